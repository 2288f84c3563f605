using NewGenViewerMVC.Views.Controllers;


namespace NewGenViewerMVC.Views
{
    /// <summary>
    /// Documentation disciplines; Default comes first and is the enum's zero value.
    /// </summary>
    public enum Discipline
    {
        Default,
        MELMEDEX,
        Structural,
        Fluids,
        Electromagnetics,
        Multiphysics,
    }


    /// <summary>
    /// Interface through which a view interacts with its controller after a window
    /// loads
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Called by a view to register the controller that will handle its events.
        /// </summary>
        void AddListener(IController controller);
    }

}
