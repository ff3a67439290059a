/* STAND-IN for the display settings of the Windows user32.dll, which does not exist here. Built
 * into libuser32.so, which Mono loads for "user32.dll". It keeps one screen mode, starting from
 * the one that USER32_SCREEN_MODE gives as WIDTHxHEIGHT (default 1024x768), and changes it on
 * request. */
#include <stdio.h>
#include <stdlib.h>

typedef struct
{
    char dmDeviceName[32];
    short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    short dmLogPixels;
    int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    int dmPanningWidth, dmPanningHeight;
} DEVMODEA;

#define ENUM_CURRENT_SETTINGS (-1)
#define DM_BITSPERPEL 0x00040000
#define DM_PELSWIDTH 0x00080000
#define DM_PELSHEIGHT 0x00100000
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADMODE (-2)

static int width, height;

static void load_mode(void)
{
    const char *mode = getenv("USER32_SCREEN_MODE");
    if (width > 0)
    {
        return;
    }
    if (mode == NULL || sscanf(mode, "%dx%d", &width, &height) != 2 || width <= 0 || height <= 0)
    {
        width = 1024;
        height = 768;
    }
}

/* Only the current mode is known, so a mode number of the list finds none. */
int EnumDisplaySettingsA(const char *device, int modeNum, DEVMODEA *mode)
{
    if (modeNum != ENUM_CURRENT_SETTINGS)
    {
        return 0;
    }
    load_mode();
    mode->dmFields = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT;
    mode->dmBitsPerPel = 32;
    mode->dmPelsWidth = width;
    mode->dmPelsHeight = height;
    return 1;
}

int ChangeDisplaySettingsA(DEVMODEA *mode, int flags)
{
    const int size = DM_PELSWIDTH | DM_PELSHEIGHT;
    load_mode();
    if ((mode->dmFields & size) != size || mode->dmPelsWidth <= 0 || mode->dmPelsHeight <= 0)
    {
        return DISP_CHANGE_BADMODE;
    }
    width = mode->dmPelsWidth;
    height = mode->dmPelsHeight;
    return DISP_CHANGE_SUCCESSFUL;
}
