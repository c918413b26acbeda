/*
 * Queries an Android device's hardware: the OpenGL ES 2 maximum texture size, total RAM, the Wi-Fi
 * MAC address, whether it is a tablet and its horizontal pixel density. The methods share no state
 * and can be called in any order. All but the texture query read a system service or the resources
 * of the Context passed in, so a live Context is needed. The texture query builds and tears down
 * its own EGL display, context and surface, so the caller needs no current GL context.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.Opengl;

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// The device's graphics, memory, Wi-Fi and screen figures.
    /// </summary>
    public static class HardwareHelper
    {
        /// <summary>
        /// Compared with Configuration.SmallestScreenWidthDp, the width in dp of the screen's
        /// narrower side, so rotating the device does not change the answer.
        /// </summary>
        private const int TabletSmallestWidthDp = 600;

        /// <summary>
        /// The largest texture side OpenGL ES 2 accepts, read through a 1x1 off-screen surface.
        /// On failure the exception is handed back and the result is 0.
        /// </summary>
        public static int GlMaximumTextureSize(out Exception exception)
        {
            exception = null;
            EGLDisplay display = EGL14.EglGetDisplay(EGL14.EglDefaultDisplay);
            // The context and surface start as EGL's "no" handles so that the finally block can
            // tell which of them were actually created and destroy only those.
            EGLContext context = EGL14.EglNoContext;
            EGLSurface surface = EGL14.EglNoSurface;
            try
            {
                // EglInitialize writes the major version to index 0 and the minor version to index
                // 1 of the same array; neither value is used afterwards.
                var version = new int[2];
                if (!EGL14.EglInitialize(display, version, 0, version, 1))
                {
                    throw new InvalidOperationException("Unable to initialize EGL");
                }

                var configs = new EGLConfig[1];
                var configCount = new int[1];
                // Asks for any config that can render OpenGL ES 2, and only the first match is
                // taken.
                int[] configAttributes = { EGL14.EglRenderableType, EGL14.EglOpenglEs2Bit, EGL14.EglNone };
                if (!EGL14.EglChooseConfig(display, configAttributes, 0, configs, 0, 1, configCount, 0) || configCount[0] == 0)
                {
                    throw new InvalidOperationException("No OpenGL ES 2 configuration");
                }

                // GL queries return values only with a current context, and a context is made
                // current with a surface; the 1x1 pbuffer never appears on screen.
                context = EGL14.EglCreateContext(display, configs[0], EGL14.EglNoContext, new[] { EGL14.EglContextClientVersion, 2, EGL14.EglNone }, 0);
                surface = EGL14.EglCreatePbufferSurface(display, configs[0], new[] { EGL14.EglWidth, 1, EGL14.EglHeight, 1, EGL14.EglNone }, 0);
                if (!EGL14.EglMakeCurrent(display, surface, surface, context))
                {
                    throw new InvalidOperationException("Unable to make the OpenGL context current");
                }

                var size = new int[1];
                GLES20.GlGetIntegerv(GLES20.GlMaxTextureSize, size, 0);
                return size[0];
            }
            catch (Exception e)
            {
                // Every failure, including ones the EGL bindings throw, comes back through the out
                // parameter with a result of 0. Callers must check the exception, because this
                // method never throws.
                exception = e;
                return 0;
            }
            finally
            {
                // Releases the context from this thread before the surface and context are
                // destroyed and the display is terminated. This runs on success and on failure
                // alike.
                EGL14.EglMakeCurrent(display, EGL14.EglNoSurface, EGL14.EglNoSurface, EGL14.EglNoContext);
                if (surface != EGL14.EglNoSurface)
                {
                    EGL14.EglDestroySurface(display, surface);
                }
                if (context != EGL14.EglNoContext)
                {
                    EGL14.EglDestroyContext(display, context);
                }
                EGL14.EglTerminate(display);
            }
        }

        /// <summary>
        /// Total memory in MB.
        /// </summary>
        public static long GetTotalMemory(Context context)
        {
            var activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            var memoryInfo = new ActivityManager.MemoryInfo();
            activityManager.GetMemoryInfo(memoryInfo);
            // TotalMem is in bytes and integer division truncates, so 3,221,225,471 bytes gives
            // 3071 MB, not 3072.
            return memoryInfo.TotalMem / (1024 * 1024);
        }

        public static string GetWifiMacAddress(Context context)
        {
            var wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            // Gives an empty string, never null, when the Wi-Fi service, its connection info or
            // the address is unavailable.
            return wifiManager?.ConnectionInfo?.MacAddress ?? string.Empty;
        }

        /// <summary>
        /// Screens at least 600 dp wide on their narrow side count as tablets.
        /// </summary>
        public static bool IsTabletDevice(Context context)
        {
            return context.Resources.Configuration.SmallestScreenWidthDp >= TabletSmallestWidthDp;
        }

        public static float GetPixelsPerInchX(Context context)
        {
            // Xdpi is the number of physical pixels per inch along the screen's X axis, as
            // DisplayMetrics reports it.
            return context.Resources.DisplayMetrics.Xdpi;
        }
    }
}
