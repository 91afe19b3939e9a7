/*
 * Creates a SecurityManager from two fixed strings when constructed and keeps it in a private
 * field.
 */
using System.ComponentModel;

namespace TubeSaver.Utility
{
    public class LicenseManager
    {
        private SecurityManager _securityManager;

        public LicenseManager()
        {
            _securityManager = new SecurityManager("KEY_XXXX", "IV_XXXXX");
        }
    }
}
