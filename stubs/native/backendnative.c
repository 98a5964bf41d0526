/* Stand-in for the natives the back end calls: the Win32 string and memory calls, the C runtime's
   safe string copies, the string class and the thread state block, all on UTF-16 text.
   NotifyChanged and ExecuteText are plain stand-ins for the wider back end, which is not here. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;
typedef struct { wchar16 *text; } WideString;          /* the string object: one text pointer */
typedef struct { wchar16 *text; int32_t option; } Session;

int32_t StringLength(const wchar16 *s)
{
    int32_t n = 0;
    while (s[n]) n++;
    return n;
}

wchar16 *CopyText(wchar16 *dest, const wchar16 *src)
{
    memcpy(dest, src, (StringLength(src) + 1) * sizeof(wchar16));
    return dest;
}

wchar16 *AppendString(wchar16 *dest, const wchar16 *src)
{
    CopyText(dest + StringLength(dest), src);
    return dest;
}

int32_t CompareStrings(const wchar16 *a, const wchar16 *b)
{
    while (*a && *a == *b) a++, b++;
    return (int32_t)*a - (int32_t)*b;
}

/* Copies when the text and its terminator fit in size characters; else leaves dest empty. */
int32_t CopyString(wchar16 *dest, uint32_t size, const wchar16 *src)
{
    if ((uint32_t)StringLength(src) >= size) { dest[0] = 0; return 34; }
    CopyText(dest, src);
    return 0;
}

/* Copies at most count characters; count 0xFFFFFFFF copies what fits, cuts and terminates. */
int32_t CopyTextLimited(wchar16 *dest, uint32_t size, const wchar16 *src, uint32_t count)
{
    uint32_t n = (uint32_t)StringLength(src), cut = 0;
    if (n > count) n = count;
    if (n >= size)
    {
        if (count != 0xFFFFFFFFu) { dest[0] = 0; return 34; }
        n = size - 1;
        cut = 80;
    }
    memcpy(dest, src, n * sizeof(wchar16));
    dest[n] = 0;
    return (int32_t)cut;
}

void *AllocateMemory(uint32_t size) { return malloc(size); }
void FreeMemory(void *p) { free(p); }

WideString *ConstructString(WideString *s, const wchar16 *text)
{
    s->text = malloc((StringLength(text) + 1) * sizeof(wchar16));
    CopyText(s->text, text);
    return s;
}

void DestroyString(WideString *s) { free(s->text); s->text = NULL; }
wchar16 *GetText(WideString *s) { return s->text; }
int32_t CompareWithText(WideString *s, const wchar16 *text) { return CompareStrings(s->text, text); }

wchar16 *ProcessStringNative(wchar16 *target, const wchar16 *source) { return CopyText(target, source); }

/* This thread's state block; byte 64 holds a pointer to this thread's data block. */
void *GetThreadState(void)
{
    static _Thread_local unsigned char state[72], data[64];
    *(void **)(state + 64) = data;
    return state;
}

void NotifyChanged(void *context, int32_t flags) { (void)context; (void)flags; }

int32_t ExecuteText(Session *session, wchar16 *text, int32_t option)
{
    session->text = text;
    session->option = option;
    return 0;
}
