using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for SearchResultFormatIcon.xaml
    /// </summary>
    public partial class SearchResultFormatIcon : UserControl
    {
        private static Dictionary<string, Func<FormatIcons.FormatIcon>> IconFactory;
        static SearchResultFormatIcon()
        {
            //Load every format icon in the assembly into a dictionary with factory methods.
            //Reflection is used to map each class by its name using its parameterless constructor.
            Assembly currentAssembly = Assembly.GetAssembly(typeof(SearchResultFormatIcon));
            // Only direct subclasses of FormatIcon count; a class deriving from another subclass
            // is not registered.
            Type[] allTypes = (from type in currentAssembly.GetTypes() where type.BaseType == typeof(Fenvalio.FormatIcons.FormatIcon) select type).ToArray();
            // Keys are the class names, so a class must be named by its uppercase extension, such
            // as TXT, to be found. Duplicate names would make ToDictionary throw.
            IconFactory = allTypes.ToDictionary(x => x.Name, x =>
            {
                // Each registered class needs a public parameterless constructor, otherwise cstr
                // is null and the factory fails when it is called.
                var cstr = x.GetConstructor(new Type[] { });
                Func<Fenvalio.FormatIcons.FormatIcon> factory = () => (Fenvalio.FormatIcons.FormatIcon)cstr.Invoke(null);
                return factory;
            });
        }
        
        public void SetExtension(string extension)
        {
            //Generic solution: clear formaticon and add a new matching from factory-methods
            IconList.Children.Clear();

            //Uppercase value
            string lookup = extension.ToUpper();

            //Look up the factory method for the extension
            if (IconFactory.ContainsKey(lookup))
            {
                IconList.Children.Add(IconFactory[lookup]());
            }
            else if (IconFactory.ContainsKey("TXT"))
            {
                //Fallback to the text icon
                IconList.Children.Add(IconFactory["TXT"]());
            }
        }

        public SearchResultFormatIcon()
        {
            InitializeComponent();
        }
    }
}
