/* Stand-in, not part of the program: wininet.dll does not exist on Linux, so this gives Mono the one
   call NetworkMonitor makes. Built as libwininet.so beside the test assemblies; it always answers
   connected through a LAN. */
int InternetGetConnectedState(int *flags, int reserved)
{
    (void)reserved;
    if (flags)
    {
        *flags = 0x02; /* INTERNET_CONNECTION_LAN */
    }
    return 1;
}
