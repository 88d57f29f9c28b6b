/* Stand-in for kernel32's SetProcessWorkingSetSize on Linux, which has no such call. Mono maps
 * "kernel32.dll" here (<dllmap> in the app's config). As Windows trims the working set when both
 * sizes are -1, this hands the heap's free memory back to the system with malloc_trim, and
 * returns nonzero (success), as the Windows call does. */
#include <malloc.h>

int SetProcessWorkingSetSize(void *processo, int tamanhoMinimo, int tamanhoMaximo)
{
    (void)processo;
    (void)tamanhoMinimo;
    (void)tamanhoMaximo;
    malloc_trim(0);
    return 1;
}
