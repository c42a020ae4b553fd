/* Shared by the Windows-DLL stand-ins: calls a static method of a managed class that the
 * running program has loaded, through Mono's embedding API. The symbols come from the mono
 * executable that loads these libraries. */
#ifndef MONO_CALL_H
#define MONO_CALL_H

#include <stdio.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>
#include <mono/metadata/debug-helpers.h>

/* Invokes namespace.klass.method (the first of that name with nargs parameters) with args, each
 * a pointer to the argument's value. Returns the boxed result, or NULL. */
static MonoObject *mono_call(const char *assembly, const char *namespace, const char *klass,
                             const char *method, int nargs, void **args)
{
    MonoImage *image = mono_image_loaded(assembly);
    MonoClass *class = image ? mono_class_from_name(image, namespace, klass) : NULL;
    MonoMethod *target = class ? mono_class_get_method_from_name(class, method, nargs) : NULL;
    MonoObject *exception = NULL;
    MonoObject *result;

    if (!target) {
        fprintf(stderr, "stub: %s.%s.%s not found\n", namespace, klass, method);
        return NULL;
    }
    result = mono_runtime_invoke(target, NULL, args, &exception);
    if (exception) {
        mono_print_unhandled_exception(exception);
        return NULL;
    }
    return result;
}

#endif
