/* Stand-in for Windows' user32.dll (not on these machines): the three hook entry points the plug-in calls. A hook is
   accepted (its handle is the procedure) and never called, as on a desktop where no mouse event comes; the next
   hook's answer is 0. */
#include <stdint.h>

void *SetWindowsHookEx(int idHook, void *lpfn, void *hMod, uint32_t dwThreadId)
{
    return lpfn;
}

int UnhookWindowsHookEx(void *hhk)
{
    return hhk != 0;
}

intptr_t CallNextHookEx(void *hhk, int nCode, intptr_t wParam, intptr_t lParam)
{
    return 0;
}
