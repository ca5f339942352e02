/*
 * Exposes bitmaps embedded in the assembly under the resource base name
 * "ePerformance.View.ViewRes" as static typed properties. One ResourceManager is built on first
 * use and shared by every property. Each getter asks it for an object by key, using the culture
 * held in Culture, and casts the result to Bitmap. Setting Culture before reading a property
 * changes which localized resource set is searched.
 */
namespace ePerformance.View
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class ViewRes
    {
        /// <summary>
        /// Cached manager, null until ResourceManager is first read.
        /// </summary>
        private static ResourceManager resourceMan;
        /// <summary>
        /// Culture passed to every lookup; a null value makes ResourceManager fall back to the
        /// current UI culture.
        /// </summary>
        private static CultureInfo resourceCulture;

        /// <summary>
        /// Holds no state; all members are static.
        /// </summary>
        internal ViewRes()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                // Builds the manager only on the first read; every later read returns the cached
                // instance.
                if (ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource name, or lookups throw
                    // MissingManifestResourceException.
                    ResourceManager temp1 = new ResourceManager("ePerformance.View.ViewRes", typeof(ViewRes).Assembly);
                    resourceMan = temp1;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                // Stays null until a caller assigns it.
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static Bitmap btnExecute_DisabledImage
        {
            get
            {
                // Fetches by exact key in the culture set in Culture, falling back through parent
                // cultures to the neutral resources.
                object obj = ResourceManager.GetObject("btnExecute_DisabledImage", resourceCulture);
                // A missing key gives null, which passes the cast as null. A stored object that is
                // not a Bitmap makes the cast throw InvalidCastException.
                return (Bitmap) obj;
            }
        }

        /// <summary>
        /// This and the following getters differ from the one above only in the resource key they
        /// request.
        /// </summary>
        internal static Bitmap btnExecute_DisabledImage_as
        {
            get
            {
                object obj = ResourceManager.GetObject("btnExecute_DisabledImage_as", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap btnExecute_HoveredImage
        {
            get
            {
                object obj = ResourceManager.GetObject("btnExecute_HoveredImage", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap btnExecute_HoveredImage_as
        {
            get
            {
                object obj = ResourceManager.GetObject("btnExecute_HoveredImage_as", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap btnExecute_NormalImage
        {
            get
            {
                object obj = ResourceManager.GetObject("btnExecute_NormalImage", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap btnExecute_NormalImage_as
        {
            get
            {
                object obj = ResourceManager.GetObject("btnExecute_NormalImage_as", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap btnExecute_PressedImage
        {
            get
            {
                object obj = ResourceManager.GetObject("btnExecute_PressedImage", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap btnExecute_PressedImage_as
        {
            get
            {
                object obj = ResourceManager.GetObject("btnExecute_PressedImage_as", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap ePerformanceAppFormTextImage
        {
            get
            {
                object obj = ResourceManager.GetObject("ePerformanceAppFormTextImage", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Bitmap ePerformanceASAppFormTextImage
        {
            get
            {
                object obj = ResourceManager.GetObject("ePerformanceASAppFormTextImage", resourceCulture);
                return (Bitmap) obj;
            }
        }
    }
}
