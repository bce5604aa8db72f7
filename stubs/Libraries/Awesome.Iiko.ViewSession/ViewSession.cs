// Stand-in for the Awesome.Iiko.ViewSession library: the view session that the plug-in registers and keeps.
namespace Awesome.Iiko.ViewSession
{
    public interface IViewSession
    {
    }

    public class ViewSession : IViewSession
    {
    }
}
