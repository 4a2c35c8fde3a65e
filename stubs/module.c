/* Stand-in for a radio module on the far end of the stand-in serial pair.
   Usage: module PORT CAPTURE VERSION SERIAL
   It answers er_module's queries (ER_CMD#V? and ER_CMD#S?) with the VERSION
   and SERIAL lines it is given; everything else it receives it appends to the
   CAPTURE file and sends back, as a module looped through a second one would. */
#include <fcntl.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    char buffer[4096];
    int port = open(argv[1], O_RDWR | O_NOCTTY);
    FILE *capture = fopen(argv[2], "a");
    ssize_t length;

    if (argc != 5 || port < 0 || !capture)
        return 1;
    while ((length = read(port, buffer, sizeof buffer - 1)) > 0) {
        buffer[length] = '\0';
        if (strstr(buffer, "ER_CMD#V?"))
            dprintf(port, "%s\r\n", argv[3]);
        else if (strstr(buffer, "ER_CMD#S?"))
            dprintf(port, "%s\r\n", argv[4]);
        else {
            fwrite(buffer, 1, length, capture);
            fflush(capture);
            write(port, buffer, length);
        }
    }
    return 0;
}
