/* Stand-in for winspool.drv under Mono, where printing goes to CUPS. SetDefaultPrinter makes the
 * named CUPS printer the default (libcups writes it to lpoptions) and has Mono's printing reload
 * its printers, so that new PrinterSettings() reports it. DocumentPropertiesW has no printer
 * driver dialog to show: it answers the size of the settings block and leaves it unchanged. */
#include <dlfcn.h>
#include <string.h>
#include "mono_call.h"

typedef struct {
    char *name;
    char *instance;
    int is_default;
    int num_options;
    void *options;
} cups_dest_t;

int SetDefaultPrinter(const char *name)
{
    void *cups = dlopen("libcups.so.2", RTLD_NOW);
    int (*get_dests)(cups_dest_t **) = cups ? dlsym(cups, "cupsGetDests") : NULL;
    int (*set_dests)(int, cups_dest_t *) = cups ? dlsym(cups, "cupsSetDests") : NULL;
    void (*free_dests)(int, cups_dest_t *) = cups ? dlsym(cups, "cupsFreeDests") : NULL;
    cups_dest_t *dests = NULL;
    int i, count, found = 0;

    if (!get_dests || !set_dests || !free_dests || !name)
        return 0;
    count = get_dests(&dests);
    for (i = 0; i < count; i++) {
        dests[i].is_default = !dests[i].instance && strcmp(dests[i].name, name) == 0;
        found |= dests[i].is_default;
    }
    if (found)
        set_dests(count, dests);
    free_dests(count, dests);
    if (found)
        mono_call("System.Drawing", "System.Drawing.Printing", "PrintingServicesUnix", "LoadPrinters", 0, NULL);
    return found;
}

int DocumentPropertiesW(intptr_t hwnd, intptr_t printer, const void *device_name, void *output, void **input, int mode)
{
    return mode == 0 ? 1024 : 1;
}
