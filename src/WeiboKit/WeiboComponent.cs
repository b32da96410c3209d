/*
 * Receives the plugin's reply messages on the WeiboGameObject and forwards each to the handler
 * Weibo last installed, dropping replies that arrive while no handler is set. It survives scene
 * loads so later replies still find it.
 */
using System;
using UnityEngine;

namespace WeiboKit
{
    public class WeiboComponent : MonoBehaviour
    {
        public Action<string> LoginSuccessAction { get; set; }
        public Action LoginFailAction { get; set; }
        public Action<string> RequestSuccessAction { get; set; }
        public Action<string> RequestFailAction { get; set; }

        public void Awake()
        {
            DontDestroyOnLoad(this);
        }

        public void LoginSuccess(string accessToken)
        {
            if (LoginSuccessAction != null)
                LoginSuccessAction(accessToken);
        }

        public void LoginFail()
        {
            if (LoginFailAction != null)
                LoginFailAction();
        }

        public void RequestSuccess(string response)
        {
            if (RequestSuccessAction != null)
                RequestSuccessAction(response);
        }

        public void RequestFail(string response)
        {
            if (RequestFailAction != null)
                RequestFailAction(response);
        }
    }
}
