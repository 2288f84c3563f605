/*
 * Holds a shared default zoom factor and step size, and works out the next factor when zooming in
 * or out.
 */
namespace NewGenViewerMVC.Data
{
    public class ZoomConstants
    {

        public static float DEFAULT_ZOOM_FACTOR = 1.0f;
         public static float ZOOM_INCREMENT = 0.1f;

         public static float ZoomOut(float currentZoomFactor)
         {
             // Steps down only while the result stays above zero, so a factor of 0.1 stays at 0.1.
             if (currentZoomFactor - ZOOM_INCREMENT > 0)
                 return currentZoomFactor - ZOOM_INCREMENT;

             return currentZoomFactor;
         }

         public static float ZoomIn(float currentZoomFactor)
         {
             return currentZoomFactor + ZOOM_INCREMENT;
         }
    }
}
