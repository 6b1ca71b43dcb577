// Plain stand-in for the AppLimit.NetSparkle auto-updater, which no registry here serves.
// It checks for nothing and never installs an update, so beforeExit is never raised.
using System;

namespace AppLimit.NetSparkle
{
    public class Sparkle
    {
        public Sparkle(string appcastUrl)
        {
            AppcastUrl = appcastUrl;
        }

        public string AppcastUrl { get; private set; }

#pragma warning disable 67
        public event EventHandler beforeExit;
#pragma warning restore 67

        public void StartLoop(bool doInitialCheck, bool forceInitialCheck)
        {
        }
    }
}
