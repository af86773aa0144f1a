/* Stand-in for the host program's window: PostMessage prints each message it is given. */
#include <stdio.h>

int PostMessage(int hWnd, int Msg, int wParam, int lParam)
{
    printf("PostMessage hWnd=%d Msg=0x%x wParam=%d lParam=%d\n", hWnd, Msg, wParam, lParam);
    fflush(stdout);
    return 1;
}
