/* Stand-in for the inpout32 parallel-port driver: Inp32 reads the byte of port N from the file $LPT_DIR/N. */
#include <stdio.h>
#include <stdlib.h>

int Inp32(int adress)
{
    char path[4096];
    int value = 0;
    FILE *f;
    const char *dir = getenv("LPT_DIR");

    snprintf(path, sizeof path, "%s/%d", dir ? dir : ".", adress);
    f = fopen(path, "r");
    if (!f)
        return 0;
    if (fscanf(f, "%d", &value) != 1)
        value = 0;
    fclose(f);
    return value;
}
