/* Stand-in for SnowyImageCopy.exe, the program that copies photos from a FlashAir Wi-Fi SD card
 * into the local folder that its own settings name. The card is the folder named by the
 * environment variable STANDIN_SNOWY_FOLDER; the local folder is STANDIN_SNOWY_OUTPUT (where the
 * capture programs look: ...\Files\SnowyImageCopy\FlashAirImages), else FlashAirImages beside
 * this program. The card's JPEGs are copied, and new ones as they come, until the program is
 * ended (the capture programs kill the process named "SnowyImageCopy"). It takes no arguments
 * and contacts no address. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

void copy_feed(const char *feed, const char *output);

int main(int argc, char **argv)
{
    char beside[4096];
    const char *output = getenv("STANDIN_SNOWY_OUTPUT"), *slash = strrchr(argv[0], '/');
    snprintf(beside, sizeof beside, "%.*sFlashAirImages", slash ? (int)(slash + 1 - argv[0]) : 0, argv[0]);
    copy_feed(getenv("STANDIN_SNOWY_FOLDER"), output ? output : beside);
    return 0;
}
