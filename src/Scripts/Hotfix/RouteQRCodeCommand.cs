/*
 * Takes a scanned string from the notification body and hands it to a shared static QRCodeRouter.
 * It then acts on the QRRouteResult that comes back. For a handled code with CloseScanner set, it
 * sends EVT_QR_ROUTE_HANDLED and shows the optional toast for its duration. Unless the handler
 * already navigated, it then opens ViewName, or failing that sends Notification, closing the
 * scanner in each branch where CloseScanner is set. A null or unhandled result sends
 * EVT_QR_ROUTE_UNSUPPORTED with the code.
 */
using PureMVC.Interfaces;
using System;
using System.Diagnostics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 扫一扫总路由命令。交给QRCodeRouter分发到各个处理器；
    /// 未命中时发EVT_QR_ROUTE_UNSUPPORTED。
    /// 目前内置的处理器见RunToHardwareProtocolHandler。
    /// </summary>
    public class RouteQRCodeCommand : VeryCommand
    {
        private static QRCodeRouter BuildDefaultRouter()
        {
            return new QRCodeRouter()
                .Register(new RunToHardwareProtocolHandler());
        }

        /// <summary>
        /// Adds to the one static router, so a handler registered here applies to every later scan
        /// in the process.
        /// </summary>
        public static void RegisterHandler(IQRProtocolHandler handler)
        {
            Router.Register(handler);
        }

        /// <summary>
        /// Built once during static initialization with the built-in handler, and shared by all
        /// command instances.
        /// </summary>
        private static readonly QRCodeRouter Router = BuildDefaultRouter();

        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            try
            {
                // A body that is not a string reaches the router as null.
                string code = notification?.Body as string;
                QRRouteResult result = await Router.RouteAsync(code, Facade);
                if (result != null && result.Handled)
                {
                    if (result.CloseScanner)
                    {
                        Facade.SendNotification("EVT_QR_ROUTE_HANDLED", code);
                        if (!string.IsNullOrEmpty(result.ToastMessage))
                        {
                            // 先展示需要弹出的提示
                            Facade.ShowHint(result.ToastMessage, false);
                            // A negative toast duration is clamped to 0, so it never shortens the
                            // flow.
                            int delay = Mathf.Max(0, result.ToastDurationMs);
                            await FSTask.Delay(delay);
                        }
                    }

                    // When the handler navigated by itself, only the scanner is closed.
                    if (!result.HandlerDidNavigate)
                    {
                        if (!string.IsNullOrEmpty(result.ViewName))
                        {
                            // 先关掉相机/loading再显示过渡页，避免两个UI并存
                            if (result.CloseScanner)
                            {
                                Facade.SendNotificationImmediately("EVT_QR_CLOSE_SCANNER");
                                await FSTask.Delay(500); // 等关闭相机扫描动画结束再显示过渡页
                            }
                            // The Payload overload is used only when a payload exists.
                            if (result.Payload != null) Facade.NavigateView(result.ViewName, result.Payload);
                            else Facade.NavigateView(result.ViewName);
                        }
                        else if (!string.IsNullOrEmpty(result.Notification))
                        {
                            Facade.SendNotification(result.Notification, result.Payload);
                            if (result.CloseScanner)
                            {
                                Facade.SendNotificationImmediately("EVT_QR_CLOSE_SCANNER");
                            }
                        }
                        else if (result.CloseScanner)
                        {
                            Facade.SendNotificationImmediately("EVT_QR_CLOSE_SCANNER");
                        }
                    }
                    else if (result.CloseScanner)
                    {
                        Facade.SendNotificationImmediately("EVT_QR_CLOSE_SCANNER");
                    }
                }
                else
                {
                    Debug.Log($"[QR] No handler matched for: {code}");
                    Facade.SendNotification("EVT_QR_ROUTE_UNSUPPORTED", code);
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown from an async void method, so it goes to the
                // synchronization context.
                Debug.LogError($"[QR] Error routing QR code: {e.Message}");
                throw;
            }
        }
    }
}
