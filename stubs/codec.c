/*
 * Stand-in for the codec libraries of the recorder's cards (VoiceCvt.dll, fihocodec.dll,
 * VoiceBoost.dll, SolsaLinCodec.dll, wavkit.dll), which are Windows DLLs of the device. The
 * recorder stand-in writes its recordings as plain WAV whatever their extension, so converting
 * and decrypting copy the file as it is; a conversion is done at once (progress 100), channel 0
 * is always free, and VoiceBoost writes the WAV with its 16-bit samples scaled by the gain.
 * Paths may come with Windows backslashes; they are read as slashes. Mono finds these functions
 * under the DLL names through the dllmap that the setup writes beside the site's DLL.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static int copy_file(const char *source, const char *target)
{
    char *s = unix_path(source), *t = unix_path(target);
    FILE *in = fopen(s, "rb"), *out = in ? fopen(t, "wb") : NULL;
    char buf[8192];
    size_t n;
    int ret = (in && out) ? 0 : -1;
    while (ret == 0 && (n = fread(buf, 1, sizeof(buf), in)) > 0)
        if (fwrite(buf, 1, n, out) != n)
            ret = -1;
    if (in)
        fclose(in);
    if (out)
        fclose(out);
    free(s);
    free(t);
    return ret;
}

/* VoiceCvt.dll */
short GX_InitCvt(void) { return 0; }
short GX_StartCvtToFileWave(const char *source, const char *target, unsigned short type, double factor)
{
    return copy_file(source, target);
}
short GX_StopCvtToFileWave(void) { return 0; }
short GX_GetCvtVoiceProcess(void) { return 100; }

/* fihocodec.dll */
int cvt_FihoCodec(const char *source, int sourcecodec, const char *target, int destcodec)
{
    return copy_file(source, target);
}
int cvt_GetConvertProgress(void) { return 100; }
int cvt_StopConvert(void) { return 0; }
int cvt_mul_GetFreeTransFormChannel(void) { return 0; }
int cvt_mul_FihoCodec(int channel, const char *source, int sourcecodec, const char *target, int destcodec)
{
    return copy_file(source, target);
}
int cvt_mul_GetConvertProgress(int channel) { return 100; }
int cvt_mul_StopConvert(int channel) { return 0; }

/* wavkit.dll */
int g729_2_mp3(const char *source, const char *target) { return copy_file(source, target); }

/* SolsaLinCodec.dll */
int cvt_SetVoiceMask(const char *pass) { return 0; }
int cvt_DecryptFile(const char *source, int sourcecode, const char *target)
{
    return copy_file(source, target);
}

/* VoiceBoost.dll: a 16-bit PCM WAV with its samples multiplied by gain, clipped. */
int VoiceBoost(const char *source, const char *target, float gain)
{
    char *s = unix_path(source), *t = unix_path(target);
    FILE *in = fopen(s, "rb");
    long size = 0, pos;
    unsigned char *data = NULL;
    int ret = -1;
    if (in && fseek(in, 0, SEEK_END) == 0 && (size = ftell(in)) > 44) {
        data = malloc(size);
        rewind(in);
        if (fread(data, 1, size, in) == (size_t) size && memcmp(data, "RIFF", 4) == 0 && data[34] == 16) {
            /* the chunks after the header, up to "data" */
            for (pos = 12; pos + 8 <= size; pos += 8 + (data[pos + 4] | data[pos + 5] << 8 | data[pos + 6] << 16 | data[pos + 7] << 24)) {
                if (memcmp(data + pos, "data", 4) == 0) {
                    long i;
                    for (i = pos + 8; i + 1 < size; i += 2) {
                        float v = (short) (data[i] | data[i + 1] << 8) * gain;
                        short out = v > 32767 ? 32767 : v < -32768 ? -32768 : (short) v;
                        data[i] = out & 0xff;
                        data[i + 1] = (out >> 8) & 0xff;
                    }
                    break;
                }
            }
            FILE *out = fopen(t, "wb");
            if (out) {
                ret = fwrite(data, 1, size, out) == (size_t) size ? 0 : -1;
                fclose(out);
            }
        }
    }
    if (in)
        fclose(in);
    free(data);
    free(s);
    free(t);
    return ret;
}
