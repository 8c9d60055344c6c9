/*
 * Extends the framework login manager with a localized logout message field and a typed instance
 * accessor; logging out is passed straight to the base class.
 */
using NorneFen;
using NorneFen.Network;
using NorneFen.UI;
using System;

namespace TORRILIO
{
  public class LoginManager : NorneFen.LoginManager
  {
    [Localization]
    public string logoutMessage;

    public static new LoginManager instance
    {
      get
      {
        return NorneFen.LoginManager.instance as LoginManager;
      }
    }

    public override void OnLoggedOut(Guid userId, Guid authId, UnAuthenticateReason reason)
    {
      base.OnLoggedOut(userId, authId, reason);
    }
  }
}
