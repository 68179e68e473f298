/*
 * Stand-in for Windows' user32, built as libuser32.so so that Mono finds the program's
 * "user32.dll" imports off Windows. It rebuilds no windowing: there are no windows to enumerate,
 * every call succeeds and hands back what lets the caller go on.
 */
#include <stdint.h>
#include <unistd.h>

typedef intptr_t HWND;
typedef int BOOL;

BOOL SetWindowDisplayAffinity(HWND hWnd, uint32_t affinity) { return 1; }

BOOL EnumWindows(void *callback, intptr_t lParam) { return 1; }

int GetClassName(HWND hWnd, uint16_t *className, int maxCount) { return 0; }

BOOL IsWindow(HWND hWnd) { return hWnd != 0; }

HWND GetAncestor(HWND hWnd, uint32_t flags) { return hWnd; }

uint32_t GetWindowThreadProcessId(HWND hWnd, uint32_t *processId)
{
    if (processId)
        *processId = (uint32_t)getpid();
    return 0;
}

intptr_t SetWinEventHook(uint32_t eventMin, uint32_t eventMax, HWND hmod, void *callback,
                         uint32_t processId, uint32_t threadId, uint32_t flags)
{
    static intptr_t next = 0;
    return ++next;
}

BOOL UnhookWinEvent(intptr_t hook) { return 1; }
