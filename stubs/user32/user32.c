/* Stand-in for Windows' user32.dll under Mono, which maps user32.dll to its own library that has
   GetWindowLong but no SetWindowLong. It holds the two functions that MSAA_Relis calls: each window
   long is kept per window and index, 0 until it is set. MSAA_Relis.dll.config points user32.dll here. */
#include <stdint.h>
#include <stdlib.h>

struct window_long
{
    intptr_t hwnd;
    int index;
    uint32_t value;
    struct window_long *next;
};

static struct window_long *window_longs = NULL;

static struct window_long *find(intptr_t hwnd, int index)
{
    struct window_long *entry;
    for (entry = window_longs; entry != NULL; entry = entry->next)
        if (entry->hwnd == hwnd && entry->index == index)
            return entry;
    return NULL;
}

uint32_t GetWindowLong(intptr_t hwnd, int index)
{
    struct window_long *entry = find(hwnd, index);
    return entry != NULL ? entry->value : 0;
}

int32_t SetWindowLong(intptr_t hwnd, int index, uint32_t value)
{
    struct window_long *entry = find(hwnd, index);
    uint32_t previous;
    if (entry == NULL)
    {
        entry = calloc(1, sizeof *entry);
        entry->hwnd = hwnd;
        entry->index = index;
        entry->next = window_longs;
        window_longs = entry;
    }
    previous = entry->value;
    entry->value = value;
    return (int32_t)previous;
}
