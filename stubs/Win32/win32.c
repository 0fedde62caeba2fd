/* Stand-in for user32.dll and kernel32.dll on this machine: the calls the add-in and the client
   P/Invoke, built as libuser32.so (also named libUser32.so and libkernel32.so). FindWindow and
   SendMessage forward to the window procs the host registers; the memory calls work on this
   process's memory, as the add-in and the client share one process here. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef intptr_t (*find_proc)(const uint16_t *title);
typedef intptr_t (*send_proc)(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam);
static find_proc find_window;
static send_proc send_message;

void RegisterWindowProcs(find_proc find, send_proc send) { find_window = find; send_message = send; }

intptr_t FindWindowW(const uint16_t *className, const uint16_t *windowName)
{
    return find_window ? find_window(windowName) : 0;
}

int SendMessage(intptr_t hwnd, int msg, int wParam, int lParam)
{
    return send_message ? (int)send_message(hwnd, msg, wParam, lParam) : 0;
}

intptr_t SendMessageW(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    return send_message ? send_message(hwnd, msg, wParam, lParam) : 0;
}

int GetWindowThreadProcessId(intptr_t hwnd, int *processId)
{
    *processId = getpid();
    return 1;
}

intptr_t OpenProcess(int access, int inheritHandle, int processId)
{
    return processId == getpid() ? processId : 0;
}

void *VirtualAllocEx(intptr_t process, void *address, int size, unsigned type, unsigned protect)
{
    /* Whole pages, zeroed, as Windows commits them. */
    return calloc(1, (size + 4095) & ~4095);
}

int WriteProcessMemory(intptr_t process, void *address, const void *buffer, int size, int *written)
{
    memcpy(address, buffer, size);
    *written = size;
    return 1;
}

int VirtualFreeEx(intptr_t process, void *address, int size, unsigned type)
{
    free(address);
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}
