/* Stand-in for the sound card behind Windows' waveOut functions (winmm.dll), which NAudio's WaveOutEvent
   plays through. It takes each buffer as a device would and marks it done at once; where the environment
   variable GHOSTBAT_WAVEOUT names a file, it appends the bytes it was given to that file. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define MMSYSERR_NOERROR 0
#define WHDR_DONE 0x01
#define WHDR_PREPARED 0x02
#define WHDR_INQUEUE 0x10

typedef struct {
    uint8_t *data; uint32_t bufferLength, bytesRecorded; uintptr_t user;
    uint32_t flags, loops; void *next; uintptr_t reserved;
} WAVEHDR;

static int device;

int waveOutOpen(void **handle, uintptr_t deviceId, const void *format, void *callback, void *instance, int flags)
{
    *handle = &device;
    return MMSYSERR_NOERROR;
}

int waveOutPrepareHeader(void *handle, WAVEHDR *header, int size)
{
    header->flags |= WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

int waveOutUnprepareHeader(void *handle, WAVEHDR *header, int size)
{
    header->flags &= ~WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

int waveOutWrite(void *handle, WAVEHDR *header, int size)
{
    const char *path = getenv("GHOSTBAT_WAVEOUT");
    FILE *file = path && *path ? fopen(path, "ab") : NULL;
    if (file) {
        fwrite(header->data, 1, header->bufferLength, file);
        fclose(file);
    }
    header->flags = (header->flags & ~WHDR_INQUEUE) | WHDR_DONE;
    return MMSYSERR_NOERROR;
}

int waveOutReset(void *handle) { return MMSYSERR_NOERROR; }
int waveOutPause(void *handle) { return MMSYSERR_NOERROR; }
int waveOutRestart(void *handle) { return MMSYSERR_NOERROR; }
int waveOutClose(void *handle) { return MMSYSERR_NOERROR; }
