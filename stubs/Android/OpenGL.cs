// Stands in for the Android platform: Android.Opengl, the EGL and OpenGL ES 2 calls the app makes to
// learn the largest texture size. The host renders nothing; it answers as a common device does.
namespace Android.Opengl
{
    public sealed class EGLDisplay : Java.Lang.Object
    {
    }

    public sealed class EGLConfig : Java.Lang.Object
    {
    }

    public sealed class EGLContext : Java.Lang.Object
    {
    }

    public sealed class EGLSurface : Java.Lang.Object
    {
    }

    public static class EGL14
    {
        public const int EglContextClientVersion = 12440;
        public const int EglDefaultDisplay = 0;
        public const int EglHeight = 12374;
        public const int EglNone = 12344;
        public const int EglOpenglEs2Bit = 4;
        public const int EglRenderableType = 12352;
        public const int EglWidth = 12375;

        public static EGLContext EglNoContext { get; } = new EGLContext();

        public static EGLSurface EglNoSurface { get; } = new EGLSurface();

        public static EGLDisplay EglGetDisplay(int displayId) => new EGLDisplay();

        public static bool EglInitialize(EGLDisplay dpy, int[] major, int majorOffset, int[] minor, int minorOffset)
        {
            major[majorOffset] = 1;
            minor[minorOffset] = 4;
            return true;
        }

        public static bool EglChooseConfig(EGLDisplay dpy, int[] attribList, int attribListOffset, EGLConfig[] configs, int configsOffset, int configSize, int[] numConfig, int numConfigOffset)
        {
            // Whatever the attributes ask for, one config is given.
            configs[configsOffset] = new EGLConfig();
            numConfig[numConfigOffset] = 1;
            return true;
        }

        public static EGLContext EglCreateContext(EGLDisplay dpy, EGLConfig config, EGLContext shareContext, int[] attribList, int offset) => new EGLContext();

        public static EGLSurface EglCreatePbufferSurface(EGLDisplay dpy, EGLConfig config, int[] attribList, int offset) => new EGLSurface();

        public static bool EglMakeCurrent(EGLDisplay dpy, EGLSurface draw, EGLSurface read, EGLContext ctx) => true;

        public static bool EglDestroySurface(EGLDisplay dpy, EGLSurface surface) => true;

        public static bool EglDestroyContext(EGLDisplay dpy, EGLContext ctx) => true;

        public static bool EglTerminate(EGLDisplay dpy) => true;
    }

    public static class GLES20
    {
        public const int GlMaxTextureSize = 3379;

        /// <summary>The host answers 4096 for the largest texture side.</summary>
        public static void GlGetIntegerv(int pname, int[] @params, int offset)
        {
            if (pname == GlMaxTextureSize)
            {
                // Any other name leaves the array as it was, where GLES writes the value asked
                // for.
                @params[offset] = 4096;
            }
        }
    }
}
