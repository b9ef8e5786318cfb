/* Stand-in for advapi32.dll's SetServiceStatus, for running SSC outside Windows (Mono finds it as
 * libadvapi32.so beside SSC.exe). There is no service control manager to tell: it prints the
 * reported dwCurrentState to stderr and answers success. */
#include <stdio.h>

struct service_status {
    int dwServiceType;
    int dwCurrentState;
    int dwControlsAccepted;
    int dwWin32ExitCode;
    int dwServiceSpecificExitCode;
    int dwCheckPoint;
    int dwWaitHint;
};

int SetServiceStatus(void *handle, const struct service_status *status)
{
    (void)handle;
    fprintf(stderr, "SetServiceStatus: dwCurrentState %d\n", status->dwCurrentState);
    fflush(stderr);
    return 1;
}
