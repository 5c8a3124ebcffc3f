/*
 * One shared instance is built lazily and started once; Ready then also waits for the SDK's own
 * initialized flag, and the consent check asks the SDK whether its dialog is needed, showing the
 * caller's dialog in the editor instead.
 */
using System;
using UnityEngine;

namespace Tether {
  // The MoPub SDK's start: ads are ready once it is initialized; the GDPR consent check goes through it.
  public class AdModelMoPub {
    private static AdModelMoPub _instance;

    bool started;

    /// <summary>
    /// The first access creates and inits the instance, so even reading Ready starts the SDK.
    /// </summary>
    public static AdModelMoPub Instance {
      get {
        if (_instance == null) {
          _instance = new AdModelMoPub();
          _instance.init();
        }
        return _instance;
      }
    }

    public static bool Ready {
      get {
        return Instance.started && MoPubAndroid.IsSdkInitialized;
      }
    }

    public void init() {
      if (started) {
        return;
      }
      started = true;
      MoPubAndroid.InitializeSdk(AdBannerControlMoPub.adUnits[0]);
    }

    public bool shouldDoGdprCheck() {
      return MoPubAndroid.ShouldShowConsentDialog;
    }

    public void showGdprCheck(Action showEditorDialog) {
      if (Application.isEditor) {
        showEditorDialog();
      } else {
        MoPubAndroid.ShowConsentDialog();
      }
    }
  }
}
