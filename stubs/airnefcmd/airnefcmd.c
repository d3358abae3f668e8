/* Stand-in for airnefcmd.exe, the program that downloads photos from a camera over Wi-Fi as they
 * are taken (--action getfiles --ipaddress X --realtimedownload only --outputdir DIR ...). The
 * camera is the folder named by the environment variable STANDIN_AIRNEF_FOLDER: its JPEGs are
 * copied into --outputdir (the folder as given), and new ones as they come, until the program is
 * ended (the capture programs kill the process named "airnefcmd"). It contacts no address. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

void copy_feed(const char *feed, const char *output);

int main(int argc, char **argv)
{
    const char *output = ".", *address = "?";
    for (int i = 1; i + 1 < argc; i++)
    {
        if (!strcmp(argv[i], "--outputdir"))
            output = argv[i + 1];
        if (!strcmp(argv[i], "--ipaddress"))
            address = argv[i + 1];
    }
    printf("airnefcmd stand-in, camera %s\n", address);
    copy_feed(getenv("STANDIN_AIRNEF_FOLDER"), output);
    return 0;
}
