using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selberex.Util
{
    public class UI
    {
        /// <summary>
        /// Depth-first search below parent for the first child of type T. A null or empty childName
        /// matches any T. Returns null when nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            // Confirm parent is valid.  
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                
                // If the child is not of the request child type child
                T childType = child as T;
                // Only children that are not a T are searched recursively. A T with a different
                // name is skipped without searching beneath it.
                if (childType == null)
                {
                    // recursively drill down the tree  
                    foundChild = FindChild<T>(child, childName);

                        // If the child is found, break so we do not overwrite the found child.   
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // A T that is not a FrameworkElement has no Name, so it never matches a given
                    // name.
                    var frameworkElement = child as FrameworkElement;

                        // If the child's name is set for search    
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name   
                        foundChild = (T) child;
                        break;
                    }
                }
                else
                {
                    // child element found.    
                    foundChild = (T) child;
                    break;
                }
            }

            return foundChild;
        }
    }
}
