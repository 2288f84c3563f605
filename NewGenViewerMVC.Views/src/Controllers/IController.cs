namespace NewGenViewerMVC.Views.Controllers
{
    /// <summary>
    /// Marker for the controllers a view registers with AddListener; each view casts it back to
    /// its own controller type.
    /// </summary>
    public interface IController
    {
    }
}
