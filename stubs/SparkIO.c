/* Stand-in for the Windows driver DLL SparkIO.dll. Instead of driving the SparkIO device, it reads
 * PCI configuration space as Linux serves it: <root>/0000:BB:DD.F/config, where <root> is the
 * environment variable SPARKIO_PCI_ROOT when set, else /sys/bus/pci/devices. */
#include <stdio.h>
#include <stdlib.h>

int ReadPciDword(unsigned char Bus, unsigned char Dev, unsigned char Func, unsigned int Offset,
                 unsigned int *pData)
{
    const char *root = getenv("SPARKIO_PCI_ROOT");
    char path[4096];
    unsigned char b[4];
    FILE *f;
    size_t n = 0;

    snprintf(path, sizeof path, "%s/0000:%02x:%02x.%x/config",
             root ? root : "/sys/bus/pci/devices", Bus, Dev, Func);
    f = fopen(path, "rb");
    if (f == NULL)
        return 0;
    if (fseek(f, Offset, SEEK_SET) == 0)
        n = fread(b, 1, 4, f);
    fclose(f);
    if (n != 4)
        return 0;

    /* Configuration space is little-endian. */
    *pData = b[0] | b[1] << 8 | b[2] << 16 | (unsigned int)b[3] << 24;
    return 1;
}
