/* Stand-in for the Windows driver DLL ECIO.dll. Loading and unloading the driver do nothing: on
 * Linux the kernel's PCI driver already serves configuration space, which SparkIO.c reads. */

void LoadDriver(void)
{
}

void UnloadDriver(void)
{
}
