/* Stand-in for the smart-card side: the PC/SC calls of winscard.dll and ftpk_probe of the HS2003
 * driver. Readers and their probe answers come from SCARD_STUB_READERS, read at each call:
 * "Reader A=probe text;Reader B=" (nothing after "=" means the probe gives a null pointer). */
#include <stdlib.h>
#include <string.h>

#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002E

static char answer[1024];

int SCardEstablishContext(unsigned int scope, void *reserved1, void *reserved2, void **context)
{
    *context = (void *)1;
    return 0;
}

int SCardReleaseContext(void *context)
{
    return 0;
}

/* Writes the reader names as "A\0B\0\0" into out (when not null) and returns its size. */
static unsigned int list_readers(char *out)
{
    const char *p = getenv("SCARD_STUB_READERS");
    unsigned int size = 0;
    while (p && *p) {
        size_t entry = strcspn(p, ";"), name = strcspn(p, "=;");
        if (name > entry) name = entry;
        if (name > 0) {
            if (out) { memcpy(out + size, p, name); out[size + name] = 0; }
            size += name + 1;
        }
        p += entry;
        if (*p) p++;
    }
    if (size == 0) return 0;
    if (out) out[size] = 0;
    return size + 1;
}

int SCardListReadersA(void *context, const char *groups, char *readers, unsigned int *length)
{
    unsigned int size = list_readers(NULL);
    if (size == 0) { *length = 0; return (int)SCARD_E_NO_READERS_AVAILABLE; }
    if (readers && *length < size) return (int)SCARD_E_INSUFFICIENT_BUFFER;
    if (readers) list_readers(readers);
    *length = size;
    return 0;
}

const char *ftpk_probe(void *context, const char *reader)
{
    const char *p = getenv("SCARD_STUB_READERS");
    size_t length = strlen(reader);
    while (p && *p) {
        size_t entry = strcspn(p, ";");
        if (entry > length && strncmp(p, reader, length) == 0 && p[length] == '=') {
            size_t text = entry - length - 1;
            if (text == 0 || text >= sizeof answer) return NULL;
            memcpy(answer, p + length + 1, text);
            answer[text] = 0;
            return answer;
        }
        p += entry;
        if (*p) p++;
    }
    return NULL;
}
