/*
 * Exposed to COM so that script in a hosted login page can call its methods. Each method only
 * raises the matching event with the given argument. With no subscriber a call does nothing;
 * handlers run synchronously on the thread the script call arrives on.
 */
using System;
using System.Runtime.InteropServices;

namespace bralafen.Net
{
    /// <summary>ログイン用の html から呼ばれるオブジェクト</summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class SamlJsObject
    {
        public event EventHandler<string> SucceedLogout;
        public event EventHandler         FailedLogout;
        public event EventHandler<string> SucceedGetLoginUserId;
        
        public void LogoutSucceed(string idpUrl) { SucceedLogout           ?.Invoke(this, idpUrl); }
        public void LogoutFailed()               { FailedLogout            ?.Invoke(this, EventArgs.Empty); }
        public void GetLoginUserIdSucceed(string userId) { SucceedGetLoginUserId?.Invoke(this, userId); }
    }
}
