/* Stand-in for kernel32.dll under Mono: global memory handles are plain pointers, so locking
 * gives the pointer back; Beep rings the terminal bell (nothing in the program calls it). */
#include <stdint.h>
#include <stdio.h>

intptr_t GlobalLock(intptr_t memory)
{
    return memory;
}

int GlobalUnlock(intptr_t memory)
{
    return 1;
}

int GlobalFree(intptr_t memory)
{
    return 0;
}

int Beep(uint32_t frequency, uint32_t duration)
{
    fputc('\a', stderr);
    return 1;
}
