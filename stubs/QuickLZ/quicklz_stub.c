/*
 * Stand-in for the native QuickLZ compression library that the product loads through DllImport
 * (TalreRix.QuickLZ_x64.dll / TalreRix.QuickLZ.dll, see QuickLZFactory.cs), which has no Linux
 * build. Exports compress, size_decompressed and decompress with the same ABI. The compression is
 * a plain hash-chain LZ77 (literal runs and back-references) of this file's own design; only the
 * frame header follows what the callers (QuickLzAPI.cs) read:
 *   byte 0: flags; bit value 1 = data is compressed (clear = stored as is),
 *                  bit value 2 = long header (four-byte lengths) instead of one-byte lengths.
 *   then the whole frame length (header included), then the length of the data it holds;
 *   both little-endian, 1 byte each (3-byte header) or 4 bytes each (9-byte header).
 * Body of a compressed frame: sequences of
 *   token (high nibble = literal count, low nibble = match length - 4; 15 means more follow as
 *   bytes added up until one is below 255), literals, two-byte little-endian match distance,
 *   extra match length bytes. The last sequence has literals only: it ends where the data ends.
 */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define FLAG_COMPRESSED 1
#define FLAG_LONG_HEADER 2
#define SHORT_HEADER_SIZE 3
#define LONG_HEADER_SIZE 9
#define MIN_MATCH 4
#define MAX_DISTANCE 65535
#define WINDOW_MASK 0xFFFF
#define HASH_BITS 15
#define CHAIN_DEPTH 32

static uint32_t read32(const unsigned char *p)
{
    return (uint32_t)p[0] | ((uint32_t)p[1] << 8) | ((uint32_t)p[2] << 16) | ((uint32_t)p[3] << 24);
}

static uint32_t hash4(const unsigned char *p)
{
    return (read32(p) * 2654435761u) >> (32 - HASH_BITS);
}

static void write32(unsigned char *p, uint32_t v)
{
    p[0] = (unsigned char)v;
    p[1] = (unsigned char)(v >> 8);
    p[2] = (unsigned char)(v >> 16);
    p[3] = (unsigned char)(v >> 24);
}

/* Writes a length beyond the nibble as 255-bytes plus a last byte; 0 if it would pass end. */
static unsigned char *put_length(unsigned char *op, unsigned char *end, size_t len)
{
    while (len >= 255)
    {
        if (op >= end)
            return 0;
        *op++ = 255;
        len -= 255;
    }
    if (op >= end)
        return 0;
    *op++ = (unsigned char)len;
    return op;
}

/* One sequence: literals [lit, lit + litLen) then, if matchLen > 0, a match. 0 if out of room. */
static unsigned char *put_sequence(unsigned char *op, unsigned char *end, const unsigned char *lit,
                                   size_t litLen, size_t matchLen, size_t distance)
{
    size_t matchCode = matchLen > 0 ? matchLen - MIN_MATCH : 0;

    if (op >= end)
        return 0;
    *op++ = (unsigned char)(((litLen < 15 ? litLen : 15) << 4) | (matchCode < 15 ? matchCode : 15));
    if (litLen >= 15 && !(op = put_length(op, end, litLen - 15)))
        return 0;
    if ((size_t)(end - op) < litLen)
        return 0;
    memcpy(op, lit, litLen);
    op += litLen;
    if (matchLen == 0)
        return op;
    if (end - op < 2)
        return 0;
    *op++ = (unsigned char)distance;
    *op++ = (unsigned char)(distance >> 8);
    if (matchCode >= 15 && !(op = put_length(op, end, matchCode - 15)))
        return 0;
    return op;
}

/* LZ77 body of src[0..n) into dst[0..capacity); returns its length, or 0 if it does not fit. */
static size_t lz_compress(const unsigned char *src, size_t n, unsigned char *dst, size_t capacity)
{
    int32_t *head;
    int32_t *prev;
    unsigned char *op = dst;
    unsigned char *end = dst + capacity;
    size_t anchor = 0;
    size_t i = 0;
    size_t k;

    head = (int32_t *)malloc(sizeof(int32_t) << HASH_BITS);
    prev = (int32_t *)malloc(sizeof(int32_t) * (WINDOW_MASK + 1));
    if (!head || !prev)
    {
        free(head);
        free(prev);
        return 0;
    }
    for (k = 0; k < ((size_t)1 << HASH_BITS); k++)
        head[k] = -1;

    while (n >= MIN_MATCH && i <= n - MIN_MATCH)
    {
        uint32_t h = hash4(src + i);
        int32_t candidate = head[h];
        size_t bestLen = 0;
        size_t bestDistance = 0;
        int depth = CHAIN_DEPTH;

        while (candidate >= 0 && depth-- > 0 && i - (size_t)candidate <= MAX_DISTANCE)
        {
            size_t len = 0;
            while (i + len < n && src[candidate + len] == src[i + len])
                len++;
            if (len > bestLen)
            {
                bestLen = len;
                bestDistance = i - (size_t)candidate;
                if (i + len == n)
                    break;
            }
            candidate = prev[candidate & WINDOW_MASK];
        }

        prev[i & WINDOW_MASK] = head[h];
        head[h] = (int32_t)i;

        if (bestLen < MIN_MATCH)
        {
            i++;
            continue;
        }

        op = put_sequence(op, end, src + anchor, i - anchor, bestLen, bestDistance);
        if (!op)
            break;

        /* Positions inside the match join the chains too, so later data can refer to them. */
        for (k = i + 1; k < i + bestLen && k <= n - MIN_MATCH; k++)
        {
            uint32_t hk = hash4(src + k);
            prev[k & WINDOW_MASK] = head[hk];
            head[hk] = (int32_t)k;
        }
        i += bestLen;
        anchor = i;
    }

    if (op)
        op = put_sequence(op, end, src + anchor, n - anchor, 0, 0);

    free(head);
    free(prev);
    return op ? (size_t)(op - dst) : 0;
}

static size_t header_size(size_t bodyLength, size_t n)
{
    /* A frame shorter than the long header is not used: QuickLzDecompressAndWriteStream waits for
       9 bytes before it reads any header. */
    size_t frame = SHORT_HEADER_SIZE + bodyLength;
    return (frame <= 255 && n <= 255 && frame >= LONG_HEADER_SIZE) ? SHORT_HEADER_SIZE : LONG_HEADER_SIZE;
}

static void write_header(unsigned char *dst, int compressed, size_t headerSize, size_t frame, size_t n)
{
    if (headerSize == SHORT_HEADER_SIZE)
    {
        dst[0] = (unsigned char)(compressed ? FLAG_COMPRESSED : 0);
        dst[1] = (unsigned char)frame;
        dst[2] = (unsigned char)n;
    }
    else
    {
        dst[0] = (unsigned char)((compressed ? FLAG_COMPRESSED : 0) | FLAG_LONG_HEADER);
        write32(dst + 1, (uint32_t)frame);
        write32(dst + 5, (uint32_t)n);
    }
}

/* Compresses size bytes of source into one frame at destination, which holds size + 400 bytes.
   Returns the frame length. */
size_t compress(const unsigned char *source, unsigned char *destination, unsigned int size)
{
    size_t n = size;
    size_t storedHeader = header_size(n, n);
    size_t storedFrame = storedHeader + n;
    /* The body is only kept if it is shorter than the data and its frame shorter than the stored
       frame; it is written after room for the long header, within size + 400 bytes. */
    size_t capacity = n > 1 ? n - 1 : 0;
    size_t body = capacity > 0 ? lz_compress(source, n, destination + LONG_HEADER_SIZE, capacity) : 0;

    if (body > 0)
    {
        size_t headerSize = header_size(body, n);
        if (headerSize + body < storedFrame)
        {
            if (headerSize != LONG_HEADER_SIZE)
                memmove(destination + headerSize, destination + LONG_HEADER_SIZE, body);
            write_header(destination, 1, headerSize, headerSize + body, n);
            return headerSize + body;
        }
    }

    memcpy(destination + storedHeader, source, n);
    write_header(destination, 0, storedHeader, storedFrame, n);
    return storedFrame;
}

static size_t read_value(const unsigned char *source, size_t offset)
{
    return (source[0] & FLAG_LONG_HEADER) ? read32(source + offset) : source[offset];
}

/* Length of the data held by the frame at source. */
size_t size_decompressed(const unsigned char *source)
{
    return read_value(source, (source[0] & FLAG_LONG_HEADER) ? 5 : 2);
}

/* Length of a nibble's value plus the bytes that extend it. */
static size_t get_length(const unsigned char **ip, const unsigned char *end, size_t nibble)
{
    size_t len = nibble;
    if (nibble == 15)
    {
        unsigned char b;
        do
        {
            if (*ip >= end)
                return len;
            b = *(*ip)++;
            len += b;
        } while (b == 255);
    }
    return len;
}

/* Decompresses the frame at source into destination, which holds size_decompressed(source) bytes. */
void decompress(const unsigned char *source, unsigned char *destination)
{
    size_t headerSize = (source[0] & FLAG_LONG_HEADER) ? LONG_HEADER_SIZE : SHORT_HEADER_SIZE;
    size_t frame = read_value(source, 1);
    size_t n = size_decompressed(source);
    const unsigned char *ip = source + headerSize;
    const unsigned char *ipEnd = source + frame;
    unsigned char *op = destination;
    unsigned char *opEnd = destination + n;

    if (!(source[0] & FLAG_COMPRESSED))
    {
        memcpy(destination, ip, n);
        return;
    }

    while (op < opEnd && ip < ipEnd)
    {
        unsigned char token = *ip++;
        size_t litLen = get_length(&ip, ipEnd, token >> 4);
        size_t matchLen;
        size_t distance;
        const unsigned char *match;

        if (litLen > (size_t)(opEnd - op) || litLen > (size_t)(ipEnd - ip))
            return;
        memcpy(op, ip, litLen);
        op += litLen;
        ip += litLen;
        if (op == opEnd || ipEnd - ip < 2)
            return;

        distance = (size_t)ip[0] | ((size_t)ip[1] << 8);
        ip += 2;
        matchLen = get_length(&ip, ipEnd, token & 15) + MIN_MATCH;
        if (distance == 0 || distance > (size_t)(op - destination) || matchLen > (size_t)(opEnd - op))
            return;
        /* Byte by byte: a match may overlap the bytes it produces. */
        match = op - distance;
        while (matchLen-- > 0)
            *op++ = *match++;
    }
}
