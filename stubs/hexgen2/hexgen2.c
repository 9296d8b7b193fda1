/*
 * Stand-in for hexgen2.dll, the outside library that turns static data into Intel-hex text.
 * It is not the real library: it lays the data out as this project reads it back
 * (HCISupport.ReadToken, MTKBCMProgrammer.ReadMFIIDFromNVRam):
 *   setup code (4 bytes, little-endian), setup ID (4 ASCII bytes),
 *   and when a UUID and token are given: UUID (16 bytes), token length (2 bytes, little-endian),
 *   token (the base64 text decoded).
 * GenStaticHexStr(buf, len): buf holds the lines "address(8 hex digits)\nsetup code\nsetup ID\n"
 * optionally followed by "UUID\ntoken base64\n"; the hex text is written back into buf and its
 * length returned, or -1 when the input is malformed or the text does not fit.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int b64val(char c)
{
    const char *tbl = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    const char *p = strchr(tbl, c);
    return (c && p) ? (int)(p - tbl) : -1;
}

static int hexval(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

static int row(char *out, int outLen, int pos, int count, unsigned addr, int type, const unsigned char *data)
{
    unsigned sum = count + ((addr >> 8) & 0xFF) + (addr & 0xFF) + type;
    if (pos + 11 + count * 2 + 1 >= outLen) return -1;
    pos += sprintf(out + pos, ":%02X%04X%02X", count, addr & 0xFFFF, type);
    for (int i = 0; i < count; i++)
    {
        pos += sprintf(out + pos, "%02X", data[i]);
        sum += data[i];
    }
    return pos + sprintf(out + pos, "%02X\n", (0x100 - (sum & 0xFF)) & 0xFF);
}

int GenStaticHexStr(char *buf, int len)
{
    char *lines[5] = {0};
    int n = 0;
    char *in = strndup(buf, len);
    for (char *tok = strtok(in, "\n"); tok && n < 5; tok = strtok(NULL, "\n"))
        lines[n++] = tok;
    if (n != 3 && n != 5) { free(in); return -1; }

    unsigned char data[1024];
    int size = 0;
    char *end1, *end2;
    unsigned address = (unsigned)strtoul(lines[0], &end1, 16);
    long code = strtol(lines[1], &end2, 10);
    if (*end1 || *end2 || strlen(lines[2]) != 4) { free(in); return -1; }
    for (int i = 0; i < 4; i++) data[size++] = (unsigned char)(code >> (8 * i));
    for (int i = 0; i < 4; i++) data[size++] = (unsigned char)lines[2][i];
    if (n == 5)
    {
        int digits = 0, hi = -1;
        for (const char *p = lines[3]; *p; p++)
        {
            int v = hexval(*p);
            if (v < 0) continue;
            if (++digits > 32) { free(in); return -1; }
            if (hi < 0) hi = v; else { data[size++] = (unsigned char)(hi * 16 + v); hi = -1; }
        }
        if (digits != 32) { free(in); return -1; }
        int lenPos = size;
        size += 2;
        unsigned acc = 0; int bits = 0, tokenLen = 0;
        for (const char *p = lines[4]; *p && *p != '='; p++)
        {
            int v = b64val(*p);
            if (v < 0) continue;
            acc = (acc << 6) | v; bits += 6;
            if (bits >= 8) { bits -= 8; data[size++] = (unsigned char)(acc >> bits); tokenLen++; }
            if (size >= (int)sizeof(data)) { free(in); return -1; }
        }
        data[lenPos] = (unsigned char)tokenLen;
        data[lenPos + 1] = (unsigned char)(tokenLen >> 8);
    }
    free(in);

    char *out = malloc(len);
    unsigned char upper[2] = { (unsigned char)(address >> 24), (unsigned char)(address >> 16) };
    int pos = row(out, len, 0, 2, 0, 4, upper);
    for (int off = 0; pos >= 0 && off < size; off += 16)
        pos = row(out, len, pos, size - off < 16 ? size - off : 16, (address & 0xFFFF) + off, 0, data + off);
    if (pos >= 0) pos = row(out, len, pos, 0, 0, 1, NULL);
    if (pos >= 0) memcpy(buf, out, pos);
    free(out);
    return pos;
}
