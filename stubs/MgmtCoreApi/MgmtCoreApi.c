/*
 * Stand-in for the maker's native MgmtCoreApi / MgmtCoreApi64 library, which no registry serves.
 * GetAppxManifest and GetAppxBundleManifest read the Identity of an Appx/Msix package or bundle
 * (a zip, opened with minizip) and return its fields tab-separated, as a BSTR, in the order that
 * AppxInfo.Set reads: Name, FamilyName, FullName, Publisher, ResourceId, Version, Architecture.
 * A file that cannot be read as a package gives an empty string.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <minizip/unzip.h>
#include <openssl/sha.h>

typedef uint16_t char16;

#define FIELD_SIZE 1024

struct identity
{
    char name[FIELD_SIZE];
    char publisher[FIELD_SIZE];
    char version[FIELD_SIZE];
    char architecture[FIELD_SIZE];
    char resource_id[FIELD_SIZE];
};

/* Converts UTF-8 to UTF-16; returns the number of UTF-16 units written to out (which may be NULL). */
static size_t utf8_to_utf16(const char *text, char16 *out)
{
    const unsigned char *s = (const unsigned char *)text;
    size_t n = 0;
    while (*s)
    {
        uint32_t c = *s++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extra ? 0x3F >> extra : 0x7F;
        for (; extra > 0 && (*s & 0xC0) == 0x80; extra--)
        {
            c = (c << 6) | (*s++ & 0x3F);
        }

        if (c >= 0x10000)
        {
            if (out)
            {
                out[n] = (char16)(0xD800 + ((c - 0x10000) >> 10));
                out[n + 1] = (char16)(0xDC00 + ((c - 0x10000) & 0x3FF));
            }
            n += 2;
        }
        else
        {
            if (out)
            {
                out[n] = (char16)c;
            }
            n++;
        }
    }

    return n;
}

/* Converts a UTF-16 string to a malloc'd UTF-8 string. */
static char *utf16_to_utf8(const char16 *text)
{
    size_t length = 0;
    while (text[length])
    {
        length++;
    }

    char *out = malloc(length * 3 + 1);
    char *p = out;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }

        if (c < 0x80)
        {
            *p++ = (char)c;
        }
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }

    *p = '\0';
    return out;
}

/* Allocates a BSTR as .NET frees it: the byte length in the 4 bytes before the characters, the block starting sizeof(void*) before them. */
static char16 *to_bstr(const char *text)
{
    size_t units = utf8_to_utf16(text, NULL);
    char *block = malloc(sizeof(void *) + (units + 1) * sizeof(char16));
    char16 *chars = (char16 *)(block + sizeof(void *));
    uint32_t bytes = (uint32_t)(units * sizeof(char16));
    memcpy((char *)chars - sizeof(uint32_t), &bytes, sizeof(bytes));
    utf8_to_utf16(text, chars);
    chars[units] = 0;
    return chars;
}

/* Reads one entry of a zip file into a malloc'd NUL-terminated buffer, or returns NULL. */
static char *read_zip_entry(const char *zip_path, const char *entry)
{
    char *content = NULL;
    unzFile zip = unzOpen64(zip_path);
    if (!zip)
    {
        return NULL;
    }

    unz_file_info64 info;
    if (unzLocateFile(zip, entry, 2) == UNZ_OK && unzGetCurrentFileInfo64(zip, &info, NULL, 0, NULL, 0, NULL, 0) == UNZ_OK && unzOpenCurrentFile(zip) == UNZ_OK)
    {
        content = malloc(info.uncompressed_size + 1);
        int read = unzReadCurrentFile(zip, content, (unsigned)info.uncompressed_size);
        if (read < 0 || (uint64_t)read != info.uncompressed_size)
        {
            free(content);
            content = NULL;
        }
        else
        {
            content[read] = '\0';
        }

        unzCloseCurrentFile(zip);
    }

    unzClose(zip);
    return content;
}

/* Finds the next element named tag at or after xml; returns a pointer just past its name, or NULL. */
static const char *find_element(const char *xml, const char *tag)
{
    size_t length = strlen(tag);
    for (const char *p = strchr(xml, '<'); p; p = strchr(p + 1, '<'))
    {
        if (strncmp(p + 1, tag, length) == 0 && (isspace((unsigned char)p[1 + length]) || p[1 + length] == '/' || p[1 + length] == '>'))
        {
            return p + 1 + length;
        }
    }

    return NULL;
}

/* Copies an attribute value of the element whose attributes start at attributes, with XML entities decoded; empty if absent. */
static void get_attribute(const char *attributes, const char *name, char *out)
{
    static const char *entities[][2] = { { "&amp;", "&" }, { "&lt;", "<" }, { "&gt;", ">" }, { "&quot;", "\"" }, { "&apos;", "'" } };
    const char *p = attributes;
    out[0] = '\0';
    for (;;)
    {
        while (isspace((unsigned char)*p))
        {
            p++;
        }

        if (*p == '\0' || *p == '/' || *p == '>')
        {
            return;
        }

        const char *key = p;
        while (*p && *p != '=' && !isspace((unsigned char)*p))
        {
            p++;
        }

        size_t key_length = (size_t)(p - key);
        while (isspace((unsigned char)*p) || *p == '=')
        {
            p++;
        }

        char quote = *p;
        if (quote != '"' && quote != '\'')
        {
            return;
        }

        const char *value = ++p;
        const char *end = strchr(value, quote);
        if (!end)
        {
            return;
        }

        p = end + 1;
        if (key_length != strlen(name) || strncmp(key, name, key_length) != 0)
        {
            continue;
        }

        size_t n = 0;
        while (value < end && n < FIELD_SIZE - 1)
        {
            size_t i = 0;
            size_t count = sizeof(entities) / sizeof(entities[0]);
            while (i < count && strncmp(value, entities[i][0], strlen(entities[i][0])) != 0)
            {
                i++;
            }

            out[n++] = i < count ? entities[i][1][0] : *value;
            value += i < count ? strlen(entities[i][0]) : 1;
        }

        out[n] = '\0';
        return;
    }
}

/* The 13-character publisher id: the first 8 bytes of the SHA-256 of the UTF-16LE publisher, in groups of 5 bits. */
static void get_publisher_id(const char *publisher, char out[14])
{
    static const char alphabet[] = "0123456789abcdefghjkmnpqrstvwxyz";
    size_t units = utf8_to_utf16(publisher, NULL);
    char16 *utf16 = malloc((units + 1) * sizeof(char16));
    unsigned char *bytes = malloc(units * 2 + 1);
    unsigned char hash[SHA256_DIGEST_LENGTH];
    utf8_to_utf16(publisher, utf16);
    for (size_t i = 0; i < units; i++)
    {
        bytes[2 * i] = (unsigned char)(utf16[i] & 0xFF);
        bytes[2 * i + 1] = (unsigned char)(utf16[i] >> 8);
    }

    SHA256(bytes, units * 2, hash);
    uint64_t bits = 0;
    for (int i = 0; i < 8; i++)
    {
        bits = (bits << 8) | hash[i];
    }

    for (int i = 0; i < 12; i++)
    {
        out[i] = alphabet[(bits >> (59 - 5 * i)) & 0x1F];
    }

    out[12] = alphabet[(bits & 0x0F) << 1];
    out[13] = '\0';
    free(utf16);
    free(bytes);
}

/* Writes one record: Name, FamilyName, FullName, Publisher, ResourceId, Version, Architecture. */
static void write_record(FILE *out, const struct identity *id)
{
    char publisher_id[14];
    char upper[FIELD_SIZE];
    char lower[FIELD_SIZE];
    const char *architecture = id->architecture[0] ? id->architecture : "neutral";
    size_t i = 0;
    for (; architecture[i] && i < FIELD_SIZE - 1; i++)
    {
        upper[i] = (char)toupper((unsigned char)architecture[i]);
        lower[i] = (char)tolower((unsigned char)architecture[i]);
    }

    upper[i] = lower[i] = '\0';
    get_publisher_id(id->publisher, publisher_id);
    fprintf(out, "%s\t%s_%s\t%s_%s_%s_%s_%s\t%s\t%s\t%s\t%s",
        id->name, id->name, publisher_id,
        id->name, id->version, lower, id->resource_id, publisher_id,
        id->publisher, id->resource_id, id->version, upper);
}

/* Reads the Identity of a package manifest or bundle manifest; returns a pointer past the Identity element's name, or NULL. */
static const char *read_identity(const char *xml, struct identity *id)
{
    const char *attributes = xml ? find_element(xml, "Identity") : NULL;
    if (attributes)
    {
        get_attribute(attributes, "Name", id->name);
        get_attribute(attributes, "Publisher", id->publisher);
        get_attribute(attributes, "Version", id->version);
        get_attribute(attributes, "ProcessorArchitecture", id->architecture);
        get_attribute(attributes, "ResourceId", id->resource_id);
    }

    return attributes;
}

/* Builds the records of a package, or of a bundle and its packages, as a BSTR. */
static char16 *get_manifest(const char16 *path, int bundle)
{
    char *zip_path = utf16_to_utf8(path);
    char *text = NULL;
    size_t size = 0;
    FILE *out = open_memstream(&text, &size);
    struct identity id;
    memset(&id, 0, sizeof(id));

    char *xml = bundle ? read_zip_entry(zip_path, "AppxMetadata/AppxBundleManifest.xml") : NULL;
    const char *rest = read_identity(xml, &id);
    if (rest)
    {
        strcpy(id.resource_id, "~");
        write_record(out, &id);
        while ((rest = find_element(rest, "Package")) != NULL)
        {
            get_attribute(rest, "Version", id.version);
            get_attribute(rest, "Architecture", id.architecture);
            get_attribute(rest, "ResourceId", id.resource_id);
            fputc('\r', out);
            write_record(out, &id);
        }
    }
    else
    {
        free(xml);
        xml = read_zip_entry(zip_path, "AppxManifest.xml");
        if (read_identity(xml, &id))
        {
            write_record(out, &id);
        }
    }

    fclose(out);
    char16 *result = to_bstr(text);
    free(text);
    free(xml);
    free(zip_path);
    return result;
}

char16 *GetAppxManifest(const char16 *appxFilePath)
{
    return get_manifest(appxFilePath, 0);
}

char16 *GetAppxBundleManifest(const char16 *appxFilePath)
{
    return get_manifest(appxFilePath, 1);
}
