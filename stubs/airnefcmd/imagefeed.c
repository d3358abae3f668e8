/* Shared by the stand-ins of the programs that fetch photos from a camera or card over Wi-Fi
 * (airnefcmd, SnowyImageCopy): the device is a feed folder, and what the program would fetch is
 * each JPEG that is (or comes) into it, copied into the program's output folder. They are native
 * programs because the capture programs end them by process name, which Mono gives a managed
 * program only as the runtime's name. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static int is_jpeg(const char *name)
{
    const char *dot = strrchr(name, '.');
    return dot && (!strcasecmp(dot, ".jpg") || !strcasecmp(dot, ".jpeg"));
}

/* Copies every JPEG of the feed folder into the output folder, once each, and keeps looking for
 * new ones until the program is ended. A file is taken once it has not been written for a
 * second, and lands under its own name (name-N when that is taken), written under another name
 * first so that a look for *.jpg never sees half a file. */
void copy_feed(const char *feed, const char *output)
{
    char **copied = NULL;
    size_t count = 0;
    printf("feed %s -> %s\n", feed ? feed : "(none)", output);
    fflush(stdout);
    for (;;)
    {
        DIR *dir = feed ? opendir(feed) : NULL;
        struct dirent *entry;
        while (dir && (entry = readdir(dir)) != NULL)
        {
            char source[4096], target[4096], part[4200], buffer[65536];
            struct stat info;
            size_t i, length;
            if (!is_jpeg(entry->d_name))
                continue;
            snprintf(source, sizeof source, "%s/%s", feed, entry->d_name);
            for (i = 0; i < count && strcmp(copied[i], source); i++)
                ;
            if (i < count || stat(source, &info) != 0 || time(NULL) - info.st_mtime < 1)
                continue;
            mkdir(output, 0755);
            const char *dot = strrchr(entry->d_name, '.');
            snprintf(target, sizeof target, "%s/%s", output, entry->d_name);
            for (int n = 1; access(target, F_OK) == 0; n++)
                snprintf(target, sizeof target, "%s/%.*s-%d%s", output, (int)(dot - entry->d_name), entry->d_name, n, dot);
            snprintf(part, sizeof part, "%s.part", target);
            FILE *in = fopen(source, "rb"), *out = fopen(part, "wb");
            while (in && out && (length = fread(buffer, 1, sizeof buffer, in)) > 0)
                fwrite(buffer, 1, length, out);
            if (in)
                fclose(in);
            if (out && fclose(out) == 0 && in && rename(part, target) == 0)
            {
                copied = realloc(copied, (count + 1) * sizeof *copied);
                copied[count++] = strdup(source);
                printf("fetched %s\n", target);
                fflush(stdout);
            }
        }
        if (dir)
            closedir(dir);
        usleep(500000);
    }
}
