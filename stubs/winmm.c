/*
 * Stands in for Windows' winmm.dll on machines without Windows: the two MCI calls that
 * src/Media.cs makes, mciSendString and mciGetErrorString. No sound is played; each device
 * keeps its mode, its volume and how long its RIFF WAVE file plays.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

/* MCI's own error codes */
#define ERR_UNKNOWN_COMMAND 261
#define ERR_NOT_OPEN 263
#define ERR_FILE_NOT_FOUND 275
#define ERR_OUT_OF_RANGE 282
#define ERR_ALIAS_IN_USE 289
#define ERR_INVALID_FILE 296

static const struct { int code; const char *text; } errors[] = {
    { ERR_UNKNOWN_COMMAND, "The command is not recognised." },
    { ERR_NOT_OPEN, "No device is open under this alias." },
    { ERR_FILE_NOT_FOUND, "The file was not found." },
    { ERR_OUT_OF_RANGE, "The value is out of range." },
    { ERR_ALIAS_IN_USE, "The alias is already in use." },
    { ERR_INVALID_FILE, "The file is not a RIFF WAVE file." },
};

struct device
{
    char *alias;
    const char *mode;
    double length;  /* seconds of sound in the file */
    double played;  /* seconds played before the last start */
    double started; /* clock time of the last start */
    int repeat;
    long volume;
    struct device *next;
};

static struct device *devices;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static int is(const char *word, const char *keyword)
{
    return strcasecmp(word, keyword) == 0;
}

/* Finds the device open under alias; one played to its end without repeat is stopped by now. */
static struct device *find(const char *alias)
{
    struct device *d = devices;
    while (d != NULL && !is(d->alias, alias))
        d = d->next;
    if (d != NULL && is(d->mode, "playing") && !d->repeat && d->played + now() - d->started >= d->length)
        d->mode = "stopped";
    return d;
}

static unsigned long le32(const unsigned char *p)
{
    return p[0] | p[1] << 8 | (unsigned long)p[2] << 16 | (unsigned long)p[3] << 24;
}

/* The playing length of a RIFF WAVE file: its data chunk's size over its fmt chunk's byte rate. */
static int wave_length(const char *path, double *length)
{
    unsigned char head[12];
    unsigned long size, rate = 0;
    int err = ERR_INVALID_FILE;
    FILE *f = fopen(path, "rb");

    if (f == NULL)
        return ERR_FILE_NOT_FOUND;
    if (fread(head, 1, 12, f) == 12 && memcmp(head, "RIFF", 4) == 0 && memcmp(head + 8, "WAVE", 4) == 0)
    {
        while (fread(head, 1, 8, f) == 8)
        {
            size = le32(head + 4);
            if (memcmp(head, "fmt ", 4) == 0 && size >= 12 && fread(head, 1, 12, f) == 12)
            {
                rate = le32(head + 8);
                size -= 12;
            }
            else if (memcmp(head, "data", 4) == 0 && rate != 0)
            {
                *length = (double)size / rate;
                err = 0;
                break;
            }
            fseek(f, size + (size & 1), SEEK_CUR);
        }
    }
    fclose(f);
    return err;
}

/* open "<file>" [type mpegvideo] alias <name> */
static int open_device(char **w, int n)
{
    struct device *d;
    double length;
    int err;

    if (!(n == 4 || (n == 6 && is(w[2], "type") && is(w[3], "mpegvideo"))) || !is(w[n - 2], "alias"))
        return ERR_UNKNOWN_COMMAND;
    if (find(w[n - 1]) != NULL)
        return ERR_ALIAS_IN_USE;
    if ((err = wave_length(w[1], &length)) != 0)
        return err;
    d = calloc(1, sizeof *d);
    d->alias = strdup(w[n - 1]);
    d->mode = "open";
    d->length = length;
    d->volume = 1000;
    d->next = devices;
    devices = d;
    return 0;
}

static void forget(struct device *d)
{
    struct device **p = &devices;
    while (*p != d)
        p = &(*p)->next;
    *p = d->next;
    free(d->alias);
    free(d);
}

/* Splits text into at most max words; a word in double quotes may hold spaces. */
static int split(char *s, char **words, int max)
{
    int n = 0;
    const char *ends;

    while (n < max)
    {
        while (*s == ' ')
            s++;
        if (*s == '\0')
            break;
        ends = *s == '"' ? "\"" : " ";
        if (*s == '"')
            s++;
        words[n++] = s;
        s += strcspn(s, ends);
        if (*s != '\0')
            *s++ = '\0';
    }
    return n;
}

int mciSendString(const char *command, char *ret, int retLen, void *hwnd)
{
    char text[4096], *w[8], *end;
    struct device *d;
    int n;

    (void)hwnd;
    snprintf(text, sizeof text, "%s", command);
    n = split(text, w, 8);
    if (n > 0 && is(w[0], "open"))
        return open_device(w, n);
    if (n < 2)
        return ERR_UNKNOWN_COMMAND;
    if ((d = find(w[1])) == NULL)
        return ERR_NOT_OPEN;

    if (is(w[0], "play") && (n == 2 || (n == 3 && is(w[2], "repeat"))))
    {
        /* play always starts from the beginning of the sound */
        d->repeat = n == 3;
        d->played = 0;
        d->started = now();
        d->mode = "playing";
    }
    else if (is(w[0], "pause") && n == 2)
    {
        if (is(d->mode, "playing"))
        {
            d->played += now() - d->started;
            d->mode = "paused";
        }
    }
    else if (is(w[0], "resume") && n == 2)
    {
        if (is(d->mode, "paused"))
        {
            d->started = now();
            d->mode = "playing";
        }
    }
    else if (is(w[0], "stop") && n == 2)
        d->mode = "stopped";
    else if (is(w[0], "close") && n == 2)
        forget(d);
    else if (is(w[0], "status") && n == 3 && is(w[2], "mode"))
    {
        if (ret != NULL && retLen > 0)
            snprintf(ret, retLen, "%s", d->mode);
    }
    else if (is(w[0], "setaudio") && n == 5 && is(w[2], "volume") && is(w[3], "to"))
    {
        long volume = strtol(w[4], &end, 10);
        if (end == w[4] || *end != '\0' || volume < 0 || volume > 1000)
            return ERR_OUT_OF_RANGE;
        d->volume = volume;
    }
    else
        return ERR_UNKNOWN_COMMAND;
    return 0;
}

int mciGetErrorString(int err, char *text, int len)
{
    size_t i;

    for (i = 0; i < sizeof errors / sizeof errors[0]; i++)
    {
        if (errors[i].code == err)
        {
            if (text != NULL && len > 0)
                snprintf(text, len, "%s", errors[i].text);
            return 1;
        }
    }
    return 0;
}
