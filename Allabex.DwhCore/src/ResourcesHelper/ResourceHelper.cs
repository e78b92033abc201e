/*
 * Loads images, icons, strings and raw streams embedded in assemblies, usually looking first in
 * the assembly held by the shared ResourcesMap and then in its default assembly. The map is set
 * through Initialize or created on first use with no own assembly, so lookups made before
 * initialization reach only the default assembly. Images are found by matching the end of manifest
 * resource names. The single-name lookups can rename them through the map's GetMappedImage and
 * cache them by name. Most image overloads return a warning image from this assembly when nothing
 * matches. Icons for file extensions come from the shell via an empty temporary file with that
 * extension.
 */
using System;
using System.Reflection;
using System.IO;
using System.Drawing;
using Allabex.DwhCore.Collections;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.Utils;

namespace Allabex.DwhCore.ResourcesHelper
{
    /// <summary>
    /// Вспомогательный класс. 
    /// Класс для работы с ресурсами. 
    /// Намного безопаснее по сравнению со стандартными механизмами работы с ресурсами.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// Kept in a field so the ResourcesMap getter can create it lazily. Initialize replaces it
        /// without clearing m_images, so images already cached stay as first loaded.
        /// </summary>
        private static ResourcesMap m_resourcesMap;
        /// <summary>
        /// Fallback returned by the LoadImage overloads (but not LoadImage2) when an image is not
        /// found. It is null if the warning resource itself is missing.
        /// </summary>
        private static Image m_defaultImage;
        /// <summary>
        /// Cache keyed by the image name after mapping, filled only through
        /// LoadImageInternal(string), that is LoadImage(string), LoadImage2 and LoadIconFromImage.
        /// Only successful loads are stored, so a missing image is searched for again on every
        /// call.
        /// </summary>
        private static readonly StringObjDictionary m_images = new StringObjDictionary();

        static ResourceHelper()
        {
            // Runs on first use of the class. "warning" gets the default png extension, so the
            // resource must end in ".warning.png". Because m_defaultImage is still null at this
            // point, a missing resource leaves the fallback null.
            m_defaultImage = LoadImage(Assembly.GetExecutingAssembly(), "warning");
        }

        /// <summary>
        /// Описание ресурсов (Assembly models)
        /// </summary>
        public static ResourcesMap ResourcesMap
        {
            // A lazily created map has no own assembly, but its constructor still loads the
            // default resource assembly when it can.
            get { return m_resourcesMap ?? (m_resourcesMap = new ResourcesMap(null)); }
            private set { m_resourcesMap = value; }
        }

        /// <summary>
        /// Инициализация описания ресурсов
        /// </summary>
        /// <param name="resourcesMap"></param>
        public static void Initialize(ResourcesMap resourcesMap)
        {
            // Passing null only means the next read of ResourcesMap creates a fresh map with no
            // own assembly.
            ResourcesMap = resourcesMap;
        }

        /// <summary>
        /// Инициализация описания ресурсов
        /// </summary>
        /// <param name="assemblyString"></param>
        public static void Initialize(String assemblyString)
        {
            // Assembly.Load takes a display name and throws when the assembly cannot be found, in
            // which case the previous map stays in place.
            ResourcesMap = new ResourcesMap(Assembly.Load(assemblyString));
        }

        /// <summary>
        /// Загрузка иконки.
        /// Пытается загрузить иконку из своей сборки, если нет иконки - пытается загрузить иконку из сборки по умолчанию. 
        /// Если нет иконки в сборке по умолчанию - пишет ошибку в лог и возвращает null.
        /// </summary>
        /// <param name="iconName">Имя ресурса иконки</param>
        public static Icon LoadIcon(String iconName)
        {
            Assembly resourceAssembly = ResourcesMap.Assembly;
            // Matches any manifest name ending in ".iconName.ico", ignoring case. For example,
            // "save" finds "App.Icons.save.ico", and the first match in manifest order wins.
            String resourceFile = AssemblyFindResource(resourceAssembly, iconName, "ico");
            if (resourceFile == null)
            {
                resourceAssembly = ResourcesMap.DefaultAssembly;
                resourceFile = AssemblyFindResource(resourceAssembly, iconName, "ico");
            }
            // When both lookups miss, the method logs and returns null instead of throwing;
            // resourceAssembly by then holds the default assembly, which may be null.
            if (resourceFile == null)
            {
                Loggers.Main.ErrorFormat("Не удалось найти иконку [{0}] в сборке", iconName, resourceAssembly);
                return null;
            }
            Stream resource = resourceAssembly.GetManifestResourceStream(resourceFile);
            return resource != null ? new Icon(resource) : null;
        }

        /// <summary>
        /// Загрузка иконки.
        /// </summary>
        /// <param name="assemblyType">Тип для определения сборки</param>
        /// <param name="iconName">Полное имя ресурса в заданной сборке</param>
        public static Icon LoadIcon(Type assemblyType, String iconName)
        {
            Assembly resourceAssembly = Assembly.GetAssembly(assemblyType);
            // Here iconName must be the exact, case-sensitive full manifest name. There is no
            // suffix search and no fallback, and a missing resource gives a null stream and a null
            // result.
            Stream resource = resourceAssembly.GetManifestResourceStream(iconName);
            return resource != null ? new Icon(resource) : null;
        }

        /// <summary>
        /// Загрузка иконки.
        /// </summary>
        /// <param name="assemblyType">Тип для определения сборки</param>
        /// <param name="iconName">Полное имя ресурса в заданной сборке</param>
        public static Icon LoadIcon(Type assemblyType, String iconName, Size iconSize)
        {
            Icon oIcon = LoadIcon(assemblyType, iconName);
            // new Icon(Icon, Size) picks the image in the icon closest to the requested size.
            return oIcon != null ? new Icon(oIcon, iconSize) : null;
        }

        /// <summary>
        /// Загрузка битовой карты.
        /// </summary>
        /// <param name="assemblyType">Тип для определения сборки</param>
        /// <param name="imageName">Имя изображения</param>
        public static Bitmap LoadBitmap(Type assemblyType, String imageName)
        {
            // The (0,0) point is ignored because makeTransparent is false.
            return LoadBitmap(assemblyType, imageName, false, new Point(0, 0));
        }

        /// <summary>
        /// Загрузка битовой карты с переопределением цвета в "прозрачность"
        /// </summary>
        /// <param name="assemblyType">Тип для определения сборки</param>
        /// <param name="imageName">Имя изображения</param>
        /// <param name="transparentPixel">Точка в которой будет браться цвет прозрачности</param>
        public static Bitmap LoadBitmap(Type assemblyType, String imageName, Point transparentPixel)
        {
            return LoadBitmap(assemblyType, imageName, true, transparentPixel);
        }

        /// <summary>
        /// Загрузка картинки.
        /// </summary>
        /// <param name="assemblyType"></param>
        /// <param name="imageName"></param>
        /// <param name="makeTransparent"></param>
        /// <param name="transparentPixel"></param>
        /// <returns></returns>
        private static Bitmap LoadBitmap(Type assemblyType, String imageName, bool makeTransparent, Point transparentPixel)
        {
            Assembly resourceAssembly = Assembly.GetAssembly(assemblyType);
            Stream resource = resourceAssembly.GetManifestResourceStream(imageName);
            var resImage = resource == null ? null : new Bitmap(resource);
            if (resImage != null)
            {
                if (makeTransparent)
                {
                    // Every pixel of the colour found at transparentPixel becomes transparent. The
                    // point must lie inside the bitmap, or GetPixel throws
                    // ArgumentOutOfRangeException.
                    Color transparrentColor = resImage.GetPixel(transparentPixel.X, transparentPixel.Y);
                    resImage.MakeTransparent(transparrentColor);
                }
            }

            return resImage;
        }

        /// <summary>
        /// Загрузка изображения
        /// </summary>
        /// <param name="imageName">Имя изображения</param>
        public static Image LoadImage(String imageName)
        {
            // A miss returns the warning fallback. LoadImage2 below returns null instead, so its
            // callers can tell a missing image apart from a found one.
            return LoadImageInternal(imageName) ?? m_defaultImage;
        }

        /// <summary>
        /// Загрузка изображения
        /// </summary>
        /// <param name="imageName">Имя изображения</param>
        public static Image LoadImage2(String imageName)
        {
            return LoadImageInternal(imageName);
        }

        public static Icon LoadIconFromImage(String imageName)
        {
            Bitmap bitmap = LoadImage(imageName) as Bitmap;
            if (bitmap == null) return null;
            // LoadImage falls back to the warning image, so a missing name still produces an icon
            // made from that image. Null comes only when the loaded image is not a Bitmap.
            return Icon.FromHandle(bitmap.GetHicon());
        }

        /// <summary>
        /// Загрузка изображения
        /// </summary>
        /// <param name="imageName">Имя изображения</param>
        /// <param name="fullName"></param>
        public static Image LoadImage(String imageName, bool fullName)
        {
            // Skips both the map renaming and the cache. With fullName true the name must equal a
            // manifest name ignoring case; otherwise it is split into name and extension and
            // matched by suffix.
            Image image = LoadImageInternal(ResourcesMap.Assembly, imageName, fullName);
            if (image != null) return image;
            return LoadImageInternal(ResourcesMap.DefaultAssembly, imageName, fullName) ?? m_defaultImage;
        }

        public static Image LoadImage(String assemblyName, String imageName)
        {
            return LoadImage(assemblyName, imageName, false);
        }

        public static Image LoadImage(String assemblyName, String imageName, bool fullName)
        {
            if (String.IsNullOrEmpty(assemblyName)) throw new ArgumentNullException("assemblyName", "Не инициализировано имя сборки");
            if (String.IsNullOrEmpty(imageName)) throw new ArgumentNullException("imageName", "Не инициализировано имя ресурса");

            try
            {
                // Any exception from resolving the assembly or decoding the image is logged and
                // turned into the fallback image. Only the empty-argument checks above throw.
                return LoadImageInternal(ReflectionHelper.GetAssembly(assemblyName), imageName, fullName) ?? m_defaultImage;
            }
            catch (Exception ex)
            {
                Loggers.Main.ErrorFormat("Не удалось загрузить картинку [{0}] из сборки {1}, {2}", imageName, assemblyName, ex);
            }

            return m_defaultImage;
        }

        public static Image LoadImage(Assembly assembly, String imageName)
        {
            return LoadImageInternal(assembly, imageName, false) ?? m_defaultImage;
        }

        private static Image LoadImageInternal(String imageName)
        {
            // Reads the field rather than the property, so before any map exists no renaming
            // happens. The lookup below still creates a map through the property.
            if (m_resourcesMap != null)
            {
                // GetMappedImage returns null for names the map does not override, and the base
                // ResourcesMap overrides none, so the original name is kept.
                String mappedImage = m_resourcesMap.GetMappedImage(imageName);
                if (!String.IsNullOrEmpty(mappedImage)) imageName = mappedImage;
            }
            if (m_images.Contains(imageName)) return m_images[imageName] as Image;
            // Own assembly first, then the default one; the first non-null image is the one cached
            // and returned.
            Image image = LoadImageInternal(ResourcesMap.Assembly, imageName, false) ??
                          LoadImageInternal(ResourcesMap.DefaultAssembly, imageName, false);
            if (image != null) m_images.Add(imageName, image);
            return image;
        }

        private static Image LoadImageInternal(Assembly assembly, String imageName, bool fullName)
        {
            if (assembly == null) return null;
            if (String.IsNullOrEmpty(imageName))
            {
                Loggers.Main.ErrorFormat("Не инициализировано имя изображения");
                return null;
            }

            string resourceFile = null;
            if (!fullName)
            {
                String shortResourceName = imageName;
                String ext = "png";
                // For example, "toolbar.save.png" splits into "toolbar", "save" and "png", giving
                // ext "png" and shortResourceName "toolbar.save". A name with no dot, such as
                // "save", keeps the default "png".
                String[] strings = imageName.Split('.');
                if (strings.Length > 1)
                {
                    ext = strings[strings.Length - 1];
                    shortResourceName = String.Join(".", strings, 0, strings.Length - 1);
                }
                resourceFile = AssemblyFindResource(assembly, shortResourceName, ext);
            }

            if (fullName)
            {
                // With fullName there is no splitting: imageName is used only if it equals a
                // manifest resource name, ignoring case.
                if (AssemblyContainsResource(assembly, imageName)) resourceFile = imageName;
            }

            if (resourceFile == null) return null;
            Stream resource = assembly.GetManifestResourceStream(resourceFile);
            if (resource != null)
                return Image.FromStream(resource);
            return null;
        }

        /// <summary>
        /// Загрузка строкового ресурса.
        /// </summary>
        /// <param name="assemblyName">Имя сборки, которая содержит ресурсы.</param>
        /// <param name="stringName">Имя строки в ресурсах</param>
        public static String LoadString(String assemblyName, String stringName)
        {
            return LoadString(ReflectionHelper.GetAssembly(assemblyName), stringName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stringName"></param>
        /// <returns></returns>
        public static String LoadStringCalling(String stringName)
        {
            // GetCallingAssembly is the assembly whose code called this method. Its simple name is
            // then resolved again through ReflectionHelper.
            return LoadString(Assembly.GetCallingAssembly().GetName().Name, stringName);
        }

        public static String LoadString(String stringName)
        {
            // Own assembly first, then the default one. If both give null, the key itself is
            // returned, so a missing string shows as its name.
            String result = LoadString(ResourcesMap.Assembly, stringName) ?? LoadString(ResourcesMap.DefaultAssembly, stringName);
            return result ?? stringName;
        }

        [Obsolete("Строки хранить в Properties.Resources.resx сборки Allabex.Core.Resourses")]
        public static String LoadStringFromViews(String stringName)
        {
            return LoadString("Allabex.Core.Views", stringName);
        }

        /// <summary>
        /// Загрузка строкового ресурса.
        /// </summary>
        /// <param name="assembly">Сборка, которая содержит ресурсы.</param>
        /// <param name="stringName">Имя строки в ресурсах</param>
        public static String LoadString(Assembly assembly, String stringName)
        {
            try
            {
                // Expects the resources under "<assembly simple name>.Properties.Resources", the
                // same base name Resources.Designer.cs uses for
                // Allabex.DwhCore.Properties.Resources.
                var rm = new System.Resources.ResourceManager(assembly.GetName().Name + ".Properties.Resources", assembly);
                return rm.GetString(stringName);
            }
            catch (Exception)
            {
                // A null assembly, a missing resource set or any other failure gives null, which
                // lets LoadString(string) fall through to the next assembly. A missing key also
                // yields null from GetString without throwing.
                return null;
            }
        }

        public static String AssemblyFindResource(String shortResourceName)
        {
            // With ext null only ".shortResourceName" is matched, so the name has to include its
            // extension.
            return AssemblyFindResource(shortResourceName, null);
        }

        /// <summary>
        /// Метод проверяет наличие ресурса в сборке.
        /// Проверка идёт сначало в своей сборке, а затем в сборке по умолчанию. 
        /// Если ресурса не существует - возвращается null
        /// </summary>
        /// <param name="shortResourceName">Короткое имя ресурса</param>
        /// <param name="ext"></param>
        public static String AssemblyFindResource(String shortResourceName, String ext)
        {
            return AssemblyFindResource(ResourcesMap.Assembly, shortResourceName, ext) ?? AssemblyFindResource(ResourcesMap.DefaultAssembly, shortResourceName, ext);
        }

        /// <summary>
        /// Метод проверяет наличие ресурса в сборке. 
        /// Если ресурса не существует - возвращается null
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="shortResourceName">Короткое имя ресурса</param>
        /// <param name="ext"></param>
        public static String AssemblyFindResource(Assembly assembly, String shortResourceName, String ext)
        {
            if (assembly == null) return null;
            if (String.IsNullOrEmpty(shortResourceName))
            {
                // An empty name throws here, whereas the image loaders log and return null.
                throw new ArgumentNullException("shortResourceName", "Не инициализировано имя ресурса");
            }

            // The leading dot anchors the match at a name segment: ".save.ico" matches
            // "App.Icons.save.ico" but not "App.Icons.autosave.ico". The comparison ignores case,
            // and the first match in manifest order is returned.
            return
                Array.Find(assembly.GetManifestResourceNames(), s =>
                                                                s.EndsWith(ext == null
                                                                               ? String.Format(".{0}", shortResourceName)
                                                                               : String.Format(".{0}.{1}", shortResourceName, ext),
                                                                           StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool AssemblyContainsResource(Assembly assembly, String fullResourceName)
        {
            if (assembly == null) return false;
            if (String.IsNullOrEmpty(fullResourceName)) return false;

            // Whole-name comparison ignoring case, unlike the suffix match in
            // AssemblyFindResource.
            return Array.Exists(assembly.GetManifestResourceNames(), s => s.Equals(fullResourceName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Извлечение иконки из расширения.
        /// </summary>
        /// <param name="ext">Расширение файла</param>
        public static Icon ExtractAssociatedIcon(String ext)
        {
            if (String.IsNullOrEmpty(ext))
            {
                return null;
            }
            // A real empty file is needed because Icon.ExtractAssociatedIcon throws
            // FileNotFoundException for a path that does not exist. The finally block deletes the
            // file whether extraction succeeds or fails.
            String fileName = PathHelper.GetTempFileName(ext);
            try
            {
                using (var fs = File.Create(fileName))
                {
                    fs.Close();
                }
                return NeedIcon(fileName, ext) ? Icon.ExtractAssociatedIcon(fileName) : null;
            }
            catch (Exception ex)
            {
                // Failures are shown to the user and logged, and the caller gets null rather than
                // an exception.
                ErrorHelper.ShowAndLogError(String.Format("Ошибка при получении иконки для расширения {0}", ext), ex);
                return null;
            }
            finally
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Проквериет нужность иконки, на основе списка известных недопустимых расширений
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="ext">Расширение</param>
        /// <returns>Истина если иконка нужна. Иначе - ложь.</returns>
        private static bool NeedIcon(string fileName, string ext)
        {
            String fileExecutable = Win32.FindExecutable(fileName);
            // An empty result from FindExecutable is treated as no associated program.
            Boolean result = !String.IsNullOrEmpty(fileExecutable);

            Boolean knownExtension = false;
            if (result)
            {
                switch (ext)
                {
                    case "doc":
                    case "dot":
                        result = fileExecutable.ToLower() == "winword.exe";
                        knownExtension = true;
                        break;
                    case "xls":
                    case "xlt":
                        result = fileExecutable.ToLower() == "excel.exe";
                        knownExtension = true;
                        break;
                }
            }
            // Returns false only for "doc", "dot", "xls" or "xlt" (exact lower case) whose program
            // was found but is not winword.exe or excel.exe respectively. Every other extension,
            // or one with no program found, returns true.
            return (result || !knownExtension);
        }


        /// <summary>
        /// Извлечение изображения из расширения.
        /// </summary>
        /// <param name="ext">Расширение файла</param>
        public static Image ExtractAssociatedImage(String ext)
        {
            Icon icon = ExtractAssociatedIcon(ext);
            Image image = null;
            if (icon != null)
            {
                image = icon.ToBitmap();
            }
            else
            {
                // With no icon, Word and Excel extensions fall back to the "word" and "excel"
                // images. ToLower lets "DOC" match here too, and any other extension yields null.
                switch (ext.ToLower())
                {
                    case "doc":
                    case "dot":
                        image = LoadImage("word");
                        break;
                    case "xls":
                    case "xlt":
                        image = LoadImage("excel");
                        break;
                }
            }
            return image;
        }

        public static Stream LoadStream(string fileName)
        {
            // fileName must be an exact, case-sensitive manifest name; there is no suffix search,
            // and null comes back only if neither assembly has it.
            return LoadStream(ResourcesMap.Assembly, fileName) ?? LoadStream(ResourcesMap.DefaultAssembly, fileName);
        }

        public static Stream LoadStream(Assembly assembly, string fileName)
        {
            if (assembly == null) return null;
            if (String.IsNullOrEmpty(fileName))
            {
                Loggers.Main.ErrorFormat("Не инициализировано имя ресурса");
                return null;
            }
            return assembly.GetManifestResourceStream(fileName);
        }
    }
}
