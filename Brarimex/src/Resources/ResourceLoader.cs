/*
 * Loads embedded manifest resources as raw streams, icons or bitmaps from the assembly of the
 * method that calls in.
 */
using System;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Brarimex.Resources
{
    public class ResourceLoader
    {
        public ResourceLoader() {}

        /// <summary>
        /// Returns null when the name is not found; otherwise the caller owns and must close the
        /// stream. The name must match a manifest resource name exactly.
        /// </summary>
        public static Stream GetResourceStream(string fullResourceName)
        {
            Assembly assembly; 
            Stream stream = null;

            // Uses Calling Assembly as the main lookup point..
            assembly = Assembly.GetCallingAssembly();

            string[] names = assembly.GetManifestResourceNames();

            stream = assembly.GetManifestResourceStream(fullResourceName); 

            return stream;
        }

        /// <summary>
        /// Throws instead of returning null when the resource is missing, and closes the stream
        /// once the Icon is built.
        /// </summary>
        public static Icon LoadIcon(string fullResourceName)
        {
            Assembly assembly;
            Stream stream = null;
            Icon icon = null;
            
            // Uses Calling Assembly as the main lookup point..
            assembly = Assembly.GetCallingAssembly();

            string[] names = assembly.GetManifestResourceNames();
           
            stream = assembly.GetManifestResourceStream(fullResourceName); 			

            if(stream != null)
            {
                icon = new Icon(stream);
                stream.Close();
            }
            else
            {
                throw( new Exception( String.Format("Unable to find image resource named {0} in any assembly", fullResourceName )) );
            }
            return icon;
        }

        public static Bitmap LoadBitmap(string fullResourceName)
        {
            Bitmap bitmap = null;
            Assembly assembly;
            Stream stream = null;
            
            // Uses Calling Assembly as the main lookup point..
            assembly = Assembly.GetCallingAssembly();
  
            string[] names = assembly.GetManifestResourceNames();
            
            stream = assembly.GetManifestResourceStream(fullResourceName); 			

            if(stream != null)
            {
                // The image is copied into a new Bitmap so the result no longer depends on the
                // stream, which is closed below; GDI+ otherwise keeps reading from the stream a
                // Bitmap was created from.
                using (Bitmap source = new Bitmap(stream))
                {
                    bitmap = new Bitmap(source);
                }
                stream.Close();
            }
            else
            {
                throw( new Exception( String.Format("Unable to find image resource named {0} in any assembly", fullResourceName )));
            }
            return bitmap; 
        }
    }
}
