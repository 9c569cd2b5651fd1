/*
 * Sends a scanned string to the first registered handler whose CanHandle accepts it and returns
 * that handler's awaited result. Handlers are tried in registration order, so earlier ones win.
 * Blank input or no match gives null, which callers must handle.
 */
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;

namespace Scripts.Hotfix
{

    // 路由器
    public class QRCodeRouter
    {
        private readonly List<IQRProtocolHandler> _handlers = new List<IQRProtocolHandler>();

        public QRCodeRouter Register(IQRProtocolHandler handler)
        {
            // Null handlers are silently dropped, and returning this lets Register calls be
            // chained.
            if(null!=handler) _handlers.Add(handler);
            return this;
        }

        public async FSTask<QRRouteResult> RouteAsync(string code, VeryFacade facade)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }

            foreach (var h in _handlers)
            {
                if (h.CanHandle(code))
                {
                    return await h.HandleAsync(code, facade);
                }
            }
            Debug.LogWarning("Unsupported QR content: " + code);
            return null;
        }
    }
}
