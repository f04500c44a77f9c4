/* Stand-in for Windows' Audio Compression Manager (msacm32.dll), which NAudio's Mp3FileReader decodes MP3
   through. It holds only the calls that NAudio makes to turn MP3 into 16-bit PCM, and decodes for real with
   libmpg123. Built as libmsacm32.so and libMsacm32.so: NAudio asks for it under both names. */
#include <mpg123.h>
#include <stdint.h>
#include <stdlib.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_ERROR 1
#define ACMERR_NOTPOSSIBLE 512
#define WAVE_FORMAT_PCM 1
#define WAVE_FORMAT_MPEGLAYER3 0x55
#define ACMSTREAMHEADER_STATUSF_DONE 0x00010000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x00020000
#define ACM_STREAMSIZEF_DESTINATION 1

#pragma pack(push, 2)
typedef struct { uint16_t tag, channels; uint32_t rate, avgBytes; uint16_t blockAlign, bits, extraSize; } WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
    uint32_t cbStruct, status; uintptr_t user;
    uint8_t *src; uint32_t srcLength, srcLengthUsed; uintptr_t srcUser;
    uint8_t *dst; uint32_t dstLength, dstLengthUsed; uintptr_t dstUser;
    uint32_t reservedDriver[10];
} ACMSTREAMHEADER;

typedef struct { mpg123_handle *decoder; WAVEFORMATEX src, dst; } Stream;

/* MP3 in, PCM out: 16-bit, at the MP3's rate and channels. */
int acmFormatSuggest(void *driver, const WAVEFORMATEX *src, WAVEFORMATEX *dst, int dstSize, int flags)
{
    if (src->tag != WAVE_FORMAT_MPEGLAYER3)
        return ACMERR_NOTPOSSIBLE;
    dst->tag = WAVE_FORMAT_PCM;
    dst->channels = src->channels;
    dst->rate = src->rate;
    dst->bits = 16;
    dst->blockAlign = src->channels * 2;
    dst->avgBytes = src->rate * dst->blockAlign;
    if (dstSize >= (int)sizeof(WAVEFORMATEX))
        dst->extraSize = 0;
    return MMSYSERR_NOERROR;
}

int acmStreamOpen(Stream **handle, void *driver, const WAVEFORMATEX *src, const WAVEFORMATEX *dst, void *filter, void *callback, void *instance, int flags)
{
    if (src->tag != WAVE_FORMAT_MPEGLAYER3 || dst->tag != WAVE_FORMAT_PCM || dst->bits != 16 || dst->rate != src->rate || dst->channels != src->channels)
        return ACMERR_NOTPOSSIBLE;
    Stream *s = calloc(1, sizeof(Stream));
    s->src = *src;
    s->dst = *dst;
    if (!(s->decoder = mpg123_new(NULL, NULL)) || mpg123_format_none(s->decoder) != MPG123_OK
        || mpg123_format(s->decoder, dst->rate, dst->channels == 1 ? MPG123_MONO : MPG123_STEREO, MPG123_ENC_SIGNED_16) != MPG123_OK
        || mpg123_open_feed(s->decoder) != MPG123_OK) {
        mpg123_delete(s->decoder);
        free(s);
        return MMSYSERR_ERROR;
    }
    *handle = s;
    return MMSYSERR_NOERROR;
}

/* The largest size that the given number of bytes can turn into, with room for one whole frame. */
int acmStreamSize(Stream *s, int input, int *output, int flags)
{
    if (flags & ACM_STREAMSIZEF_DESTINATION)
        *output = (int)((int64_t)input * s->src.avgBytes / s->dst.avgBytes);
    else
        *output = (int)((int64_t)input * s->dst.avgBytes / s->src.avgBytes) + 1152 * s->dst.blockAlign;
    return MMSYSERR_NOERROR;
}

int acmStreamPrepareHeader(Stream *s, ACMSTREAMHEADER *header, int flags)
{
    header->status |= ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

int acmStreamUnprepareHeader(Stream *s, ACMSTREAMHEADER *header, int flags)
{
    header->status &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

/* Takes all the source bytes, and gives all the PCM that the decoder has for them so far. */
int acmStreamConvert(Stream *s, ACMSTREAMHEADER *header, int flags)
{
    size_t done, total = 0;
    int result = mpg123_decode(s->decoder, header->src, header->srcLength, header->dst, header->dstLength, &done);
    for (total += done; (result == MPG123_OK || result == MPG123_NEW_FORMAT) && total < header->dstLength; total += done)
        result = mpg123_decode(s->decoder, NULL, 0, header->dst + total, header->dstLength - total, &done);
    if (result == MPG123_ERR)
        return MMSYSERR_ERROR;
    header->srcLengthUsed = header->srcLength;
    header->dstLengthUsed = (uint32_t)total;
    header->status |= ACMSTREAMHEADER_STATUSF_DONE;
    return MMSYSERR_NOERROR;
}

/* Forgets what was fed so far, as a seek needs. */
int acmStreamReset(Stream *s, int flags)
{
    mpg123_close(s->decoder);
    return mpg123_open_feed(s->decoder) == MPG123_OK ? MMSYSERR_NOERROR : MMSYSERR_ERROR;
}

int acmStreamClose(Stream *s, int flags)
{
    mpg123_delete(s->decoder);
    free(s);
    return MMSYSERR_NOERROR;
}
