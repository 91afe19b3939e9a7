/* Stand-in, not part of the program: wininet.dll does not exist on Linux, so this gives Mono the one
   call NetworkMonitor makes. Built as libwininet.so beside the test assemblies; it answers connected
   through a LAN while some interface other than loopback is up with an IPv4 or IPv6 address. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>
#include <sys/socket.h>

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *addresses, *address;
    int connected = 0;
    (void)reserved;

    if (getifaddrs(&addresses) == 0)
    {
        for (address = addresses; address != NULL && !connected; address = address->ifa_next)
        {
            connected = address->ifa_addr != NULL
                && (address->ifa_addr->sa_family == AF_INET || address->ifa_addr->sa_family == AF_INET6)
                && (address->ifa_flags & IFF_UP) && !(address->ifa_flags & IFF_LOOPBACK);
        }
        freeifaddrs(addresses);
    }

    if (flags)
    {
        *flags = connected ? 0x02 : 0; /* INTERNET_CONNECTION_LAN */
    }
    return connected;
}
