/* Stand-in for the host's Windows user32.dll: answers the two calls that the manager imports
   from the X server's pointer. */
#include <X11/Xlib.h>

#define SM_SWAPBUTTON 23

static Display *display;

static int pointer_map(unsigned char map[3])
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display && XGetPointerMapping(display, map, 3) >= 3;
}

int GetSystemMetrics(int index)
{
    unsigned char map[3];
    return index == SM_SWAPBUTTON && pointer_map(map) && map[0] == 3;
}

/* Reports the physical button: VK_LBUTTON (1) is the first, VK_RBUTTON (2) the third. */
short GetAsyncKeyState(int key)
{
    unsigned char map[3];
    Window root, child;
    int root_x, root_y, x, y;
    unsigned int mask;
    if ((key != 1 && key != 2) || !pointer_map(map) || !map[key == 1 ? 0 : 2] ||
        !XQueryPointer(display, DefaultRootWindow(display), &root, &child, &root_x, &root_y, &x, &y, &mask))
        return 0;
    return (mask & (Button1Mask << (map[key == 1 ? 0 : 2] - 1))) ? (short)0x8000 : 0;
}
