/* Stand-in for user32.dll under Mono: exactly the functions that the program declares.
 * SendMessage delivers a message at once to the window's WndProc through Mono's
 * System.Windows.Forms.XplatUI.SendMessage; the window functions act through XplatUI too.
 * Each window's system menu is kept in memory, starting as the standard Windows system menu,
 * so that items inserted and removed are seen by later calls. */
#include <stdint.h>
#include <string.h>
#include "mono_call.h"

#define MF_GRAYED 0x0001
#define MF_SEPARATOR 0x0800
#define MF_BYPOSITION 0x0400
#define MAX_MENUS 256
#define MAX_ITEMS 64

typedef struct {
    int id;
    int flags;
    char text[64];
} menu_item;

typedef struct {
    intptr_t hwnd;
    int count;
    int flashing;
    menu_item items[MAX_ITEMS];
} window_state;

static window_state windows[MAX_MENUS];

static const menu_item standard_menu[] = {
    { 0xF120, 0, "&Restore" }, { 0xF010, 0, "&Move" }, { 0xF000, 0, "&Size" },
    { 0xF020, 0, "Mi&nimize" }, { 0xF030, 0, "Ma&ximize" }, { 0, MF_SEPARATOR, "" },
    { 0xF060, 0, "&Close" },
};

static void reset_menu(window_state *window)
{
    window->count = sizeof standard_menu / sizeof standard_menu[0];
    memcpy(window->items, standard_menu, sizeof standard_menu);
}

static window_state *window_of(intptr_t hwnd)
{
    int i, free_slot = -1;
    for (i = 0; i < MAX_MENUS; i++) {
        if (windows[i].hwnd == hwnd)
            return &windows[i];
        if (windows[i].hwnd == 0 && free_slot < 0)
            free_slot = i;
    }
    if (free_slot < 0)
        return NULL;
    windows[free_slot].hwnd = hwnd;
    windows[free_slot].flashing = 0;
    reset_menu(&windows[free_slot]);
    return &windows[free_slot];
}

/* The index of an item given by position or, without MF_BYPOSITION, by command id; -1 if none. */
static int index_of(window_state *menu, int item, int flags)
{
    int i;
    if (flags & MF_BYPOSITION)
        return item >= 0 && item < menu->count ? item : -1;
    for (i = 0; i < menu->count; i++)
        if (menu->items[i].id == item)
            return i;
    return -1;
}

intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    void *args[] = { &hwnd, &msg, &wparam, &lparam };
    MonoObject *result = mono_call("System.Windows.Forms", "System.Windows.Forms", "XplatUI", "SendMessage", 4, args);
    return result ? *(intptr_t *)mono_object_unbox(result) : 0;
}

/* The menu handle is the window's own state; bRevert restores the standard menu. */
intptr_t GetSystemMenu(intptr_t hwnd, int revert)
{
    window_state *window = window_of(hwnd);
    if (revert && window) {
        reset_menu(window);
        return 0;
    }
    return (intptr_t)window;
}

int GetMenuItemCount(intptr_t menu)
{
    return menu ? ((window_state *)menu)->count : -1;
}

int GetMenuItemID(intptr_t menu, int position)
{
    window_state *window = (window_state *)menu;
    return window && position >= 0 && position < window->count ? window->items[position].id : -1;
}

/* Inserts before the given item; a position past the end appends. */
int InsertMenu(intptr_t menu, int position, int flags, int id, const char *text)
{
    window_state *window = (window_state *)menu;
    int index;
    if (!window || window->count == MAX_ITEMS)
        return 0;
    index = index_of(window, position, flags);
    if (index < 0)
        index = window->count;
    memmove(&window->items[index + 1], &window->items[index], (window->count - index) * sizeof(menu_item));
    window->items[index].id = id;
    window->items[index].flags = flags & ~MF_BYPOSITION;
    strncpy(window->items[index].text, text ? text : "", sizeof window->items[index].text - 1);
    window->items[index].text[sizeof window->items[index].text - 1] = 0;
    window->count++;
    return 1;
}

int AppendMenu(intptr_t menu, int flags, int id, const char *text)
{
    return InsertMenu(menu, -1, flags | MF_BYPOSITION, id, text);
}

int RemoveMenu(intptr_t menu, int position, int flags)
{
    window_state *window = (window_state *)menu;
    int index = window ? index_of(window, position, flags) : -1;
    if (index < 0)
        return 0;
    memmove(&window->items[index], &window->items[index + 1], (window->count - index - 1) * sizeof(menu_item));
    window->count--;
    return 1;
}

/* Returns the item's previous state (0 enabled, MF_GRAYED), or -1 when there is no such item. */
int EnableMenuItem(intptr_t menu, int item, int enable)
{
    window_state *window = (window_state *)menu;
    int index = window ? index_of(window, item, enable) : -1;
    int previous;
    if (index < 0)
        return -1;
    previous = window->items[index].flags & MF_GRAYED;
    window->items[index].flags = (window->items[index].flags & ~MF_GRAYED) | (enable & MF_GRAYED);
    return previous;
}

int SetForegroundWindow(intptr_t hwnd)
{
    void *args[] = { &hwnd };
    mono_call("System.Windows.Forms", "System.Windows.Forms", "XplatUI", "SetForegroundWindow", 1, args);
    mono_call("System.Windows.Forms", "System.Windows.Forms", "XplatUI", "Activate", 1, args);
    return 1;
}

/* 9 (SW_RESTORE) undoes minimize and maximize; other commands (5, SW_SHOW) show the window. */
int ShowWindow(intptr_t hwnd, int command)
{
    if (command == 9) {
        int normal = 0;
        void *args[] = { &hwnd, &normal };
        mono_call("System.Windows.Forms", "System.Windows.Forms", "XplatUI", "SetWindowState", 2, args);
    } else {
        MonoBoolean visible = command != 0, activate = 1;
        void *args[] = { &hwnd, &visible, &activate };
        mono_call("System.Windows.Forms", "System.Windows.Forms", "XplatUI", "SetVisible", 3, args);
    }
    return 1;
}

intptr_t GetActiveWindow(void)
{
    MonoObject *result = mono_call("System.Windows.Forms", "System.Windows.Forms", "XplatUI", "GetActive", 0, NULL);
    return result ? *(intptr_t *)mono_object_unbox(result) : 0;
}

/* There is no taskbar to flash: the window's flash state is toggled (or cleared) and the
 * previous state returned, as Windows does. */
int FlashWindow(intptr_t hwnd, int invert)
{
    window_state *window = window_of(hwnd);
    int previous;
    if (!window)
        return 0;
    previous = window->flashing;
    window->flashing = invert ? !previous : 0;
    return previous;
}
