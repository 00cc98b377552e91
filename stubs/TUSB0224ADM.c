/*
 * Stand-in for the converter's driver DLL, TUSB0224ADM.DLL: a plain software device, not the
 * maker's driver. One unit, whose serial number is $TUSB0224ADM_SERIAL (default "0001"). Its
 * inputs are $TUSB0224ADM_CH1 and $TUSB0224ADM_CH2, each "frequency:amplitude[,...]" in Hz and
 * volts peak, summed as sines (unset: 0 V). Samples fall due at the set clock rate from the
 * trigger on. Return codes are those TUSB0224ADMDriver.ThrowException reads.
 *
 * Linux: cc -shared -fPIC -o TUSB0224ADM.DLL TUSB0224ADM.c -lm
 * Windows (MinGW): gcc -shared -o TUSB0224ADM.DLL TUSB0224ADM.c -Wl,--kill-at
 */
#define _USE_MATH_DEFINES
#include <math.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define API __declspec(dllexport) unsigned int __stdcall
static double now(void) {
    LARGE_INTEGER c, f;
    QueryPerformanceCounter(&c);
    QueryPerformanceFrequency(&f);
    return (double)c.QuadPart / f.QuadPart;
}
#else
#include <time.h>
#define API unsigned int
static double now(void) {
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec * 1e-9;
}
#endif

enum { OK = 0, BAD_ARGUMENT = 1, NOT_CONNECTED = 2, NOT_FOUND = 4, SAMPLING = 8 };
enum { MAX_SINES = 16, SOFTWARE_TRIGGER = 6 };
static const double VOLTS_PER_CODE = 1.25 / 8388608.0; /* Att0dB, Gain1: 1.25 V over 2^23 */

/* Fixed clocks in ClockSource's order; the four external ones are 0 (none is connected). */
static const double CLOCKS[20] = {512000, 256000, 128000, 64000, 400000, 200000, 100000, 50000,
                                  352865, 176432, 88216.2, 44108.1, 384000, 192000, 96000, 48000};

static struct {
    int count;
    double frequency[MAX_SINES], amplitude[MAX_SINES];
    double volts_per_code;
    unsigned int handed;
} input[2];

static int connected, sampling, trigger_mode;
static unsigned int pretrigger, channels;
static double rate, stopped_at;
static volatile double triggered_at = -1;

static int is_unit(const char *serial) {
    const char *own = getenv("TUSB0224ADM_SERIAL");
    return strcmp(serial, own ? own : "0001") == 0;
}

static int connected_to(const char *serial) {
    return connected && is_unit(serial);
}

static void read_input(int ch, const char *name) {
    const char *s = getenv(name);
    char *end;
    input[ch].count = 0;
    while (s && *s && input[ch].count < MAX_SINES) {
        input[ch].frequency[input[ch].count] = strtod(s, &end);
        if (*end != ':') break;
        input[ch].amplitude[input[ch].count++] = strtod(end + 1, &end);
        s = *end == ',' ? end + 1 : end;
    }
}

API TUSB0224ADM_Connect(const char *serial) {
    if (!is_unit(serial)) return NOT_FOUND;
    read_input(0, "TUSB0224ADM_CH1");
    read_input(1, "TUSB0224ADM_CH2");
    input[0].volts_per_code = input[1].volts_per_code = VOLTS_PER_CODE;
    connected = 1;
    sampling = 0;
    triggered_at = -1;
    return OK;
}

API TUSB0224ADM_DisConnect(const char *serial) {
    if (!connected_to(serial)) return NOT_CONNECTED;
    connected = sampling = 0;
    return OK;
}

/* Sens: 0 Att0dB, 1 Att20dB (x10); Gain: 0 x1, 1 x3, 2 x10. Coupling does not change a sine. */
API TUSB0224ADM_Ad_Input(const char *serial, unsigned char ch, unsigned char sens,
                         unsigned char couple, unsigned char gain) {
    static const double GAINS[3] = {1, 3, 10};
    (void)couple;
    if (!connected_to(serial)) return NOT_CONNECTED;
    if (sampling) return SAMPLING;
    if (ch > 1 || sens > 1 || gain > 2) return BAD_ARGUMENT;
    input[ch].volts_per_code = VOLTS_PER_CODE * (sens ? 10 : 1) / GAINS[gain];
    return OK;
}

API TUSB0224ADM_Ad_IntClock(const char *serial, unsigned char sel, unsigned int clkdiv,
                            unsigned char filter) {
    (void)filter;
    if (!connected_to(serial)) return NOT_CONNECTED;
    if (sampling) return SAMPLING;
    if (sel >= 20) return BAD_ARGUMENT;
    rate = CLOCKS[sel] / (clkdiv + 1.0);
    return OK;
}

API TUSB0224ADM_Smpl_TrgLevel(const char *serial, unsigned char select, unsigned char ain_sel,
                              int level1, int level2) {
    (void)ain_sel, (void)level1, (void)level2;
    if (!connected_to(serial)) return NOT_CONNECTED;
    if (sampling) return SAMPLING;
    trigger_mode = select;
    return OK;
}

API TUSB0224ADM_Smpl_Start(const char *serial, unsigned int pre_trg_len, unsigned char sample_ch) {
    if (!connected_to(serial)) return NOT_CONNECTED;
    if (sampling) return SAMPLING;
    if (sample_ch > 2) return BAD_ARGUMENT;
    pretrigger = pre_trg_len;
    channels = sample_ch;
    input[0].handed = input[1].handed = 0;
    sampling = 1;
    triggered_at = trigger_mode == SOFTWARE_TRIGGER ? -1 : now();
    return OK;
}

API TUSB0224ADM_Smpl_SoftTrigger(const char *serial) {
    if (!connected_to(serial)) return NOT_CONNECTED;
    if (sampling && triggered_at < 0) triggered_at = now();
    return OK;
}

API TUSB0224ADM_Smpl_Stop(const char *serial) {
    if (!connected_to(serial)) return NOT_CONNECTED;
    if (sampling) stopped_at = now();
    sampling = 0;
    return OK;
}

/* Hands the samples due since the trigger that this channel has not had yet, at most *len. */
API TUSB0224ADM_Smpl_Data(const char *serial, unsigned char ch, int *data, unsigned int *len) {
    double start = triggered_at, due;
    unsigned int n = 0, k;
    if (!connected_to(serial)) return NOT_CONNECTED;
    if (ch > 1) return BAD_ARGUMENT;
    /* SampleChannel: 0 both, 1 Ch1 only, 2 Ch2 only; Channel: 0 CH1, 1 CH2. */
    if (start >= 0 && channels != (ch == 0 ? 2u : 1u)) {
        due = pretrigger + floor(((sampling ? now() : stopped_at) - start) * rate);
        while (input[ch].handed + n < due && n < *len) {
            double t = ((double)(input[ch].handed + n) - pretrigger) / rate, v = 0, code;
            for (k = 0; k < (unsigned int)input[ch].count; k++)
                v += input[ch].amplitude[k] * sin(2 * M_PI * input[ch].frequency[k] * t);
            code = floor(v / input[ch].volts_per_code + 0.5);
            data[n++] = (int)(code > 8388607 ? 8388607 : code < -8388608 ? -8388608 : code);
        }
    }
    input[ch].handed += n;
    *len = n;
    return OK;
}
