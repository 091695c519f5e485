/* Stand-in for the vendor's native icon library (QServerIconLibDll.dll) that NASIconHelper calls: the model-icon
   database cannot be had here, so the library finds no icon and NASIconHelper shows its unknown-device icon.
   Built with gcc on Linux into libQServerIconLibDll.so, the name Mono probes for "QServerIconLibDll.dll". */
#include <stdlib.h>

typedef struct { int region; } IconLib;

int SimpleTest(void) { return 1; }

void *InitialIconLibDll(const char *appPath, const char *downloadOnlineDbPath, int mode, const char *onlineDbXml, int region)
{
    IconLib *lib = malloc(sizeof(IconLib));
    if (lib) lib->region = region;
    return lib;
}

void UninitialIconLibDll(void *lib) { free(lib); }

void GetImagePath(void *lib, const char *modelName, int width, int height, char *iconPath, int iconPathSize)
{
    if (iconPath && iconPathSize > 0) iconPath[0] = '\0';
}
