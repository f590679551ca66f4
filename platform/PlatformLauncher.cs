/*
 * Declares the hooks the game implements: error reporting, the popups for service status,
 * maintenance and updates, and the region, language and server type, which default to KOREA,
 * English and ALPHA unless overridden.
 */
using System;
using UnityEngine;

namespace platform
{
    public abstract class PlatformLauncher
    {
        public abstract void callBackNetworkFail(PlatformErrorCode.CODE code, string message);
        public abstract void actionServiece(string str, Action popup);
        public abstract void actionMaintenance(string str, Action popup);
        public abstract void actionDownload(Action popup);
        public abstract void actionOptional(Action popupYes, Action popupNo);

        public virtual REGION GetRegion()
        {
            return REGION.KOREA;
        }

        public virtual SystemLanguage GetNowLanguage()
        {
            return SystemLanguage.English;
        }

        public virtual SERVER_TYPE GetNowServer()
        {
            return SERVER_TYPE.ALPHA;
        }
    }
}
