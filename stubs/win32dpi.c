/*
 * Stand-in for the four Windows user32/gdi32 calls behind DpiHelper (SetProcessDPIAware, GetDC,
 * ReleaseDC, GetDeviceCaps), which do not exist under Mono. Zenvitor.CommUtilities.dll.config maps
 * them here. The DPI it reports comes from the ZENVITOR_DPI environment variable, 96 when unset.
 */
#include <stdlib.h>

#define LOGPIXELSX 88
#define LOGPIXELSY 90

static int screen_dc;

int SetProcessDPIAware(void)
{
    return 1;
}

void *GetDC(void *hwnd)
{
    return &screen_dc;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    return hdc == &screen_dc;
}

int GetDeviceCaps(void *hdc, int index)
{
    const char *value = getenv("ZENVITOR_DPI");
    int dpi = value != NULL ? atoi(value) : 0;

    if (index != LOGPIXELSX && index != LOGPIXELSY)
        return 0;
    return dpi > 0 ? dpi : 96;
}
