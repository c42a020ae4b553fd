/* Stand-in for urlmon.dll under Mono: the feature switch and the session's user agent, which is
 * kept here so that the agent set is the one read back. */
#include <string.h>

#define URLMON_OPTION_USERAGENT 0x10000001
#define E_INVALIDARG 0x80070057

static char user_agent[256] = "Mozilla/5.0 (X11; Linux) Mono";

int CoInternetSetFeatureEnabled(int feature, int flags, int enable)
{
    return 0;
}

int UrlMkSetSessionOption(int option, const char *buffer, int length, int reserved)
{
    if (option != URLMON_OPTION_USERAGENT || !buffer)
        return E_INVALIDARG;
    if (length >= (int)sizeof user_agent)
        length = sizeof user_agent - 1;
    memcpy(user_agent, buffer, length);
    user_agent[length] = 0;
    return 0;
}

/* Copies the agent, cut to the buffer; *length receives its full length. */
int UrlMkGetSessionOption(int option, char *buffer, int buffer_length, int *length, int reserved)
{
    if (option != URLMON_OPTION_USERAGENT || !buffer || buffer_length <= 0)
        return E_INVALIDARG;
    strncpy(buffer, user_agent, buffer_length - 1);
    buffer[buffer_length - 1] = 0;
    if (length)
        *length = strlen(user_agent);
    return 0;
}
