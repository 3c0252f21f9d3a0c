// Stand-in of System.Windows.DependencyObject and Deployment: every object shares the one UI dispatcher.
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        private static readonly Dispatcher uiDispatcher = new Dispatcher();

        public Dispatcher Dispatcher
        {
            get { return uiDispatcher; }
        }

        public bool CheckAccess()
        {
            return uiDispatcher.CheckAccess();
        }
    }

    public class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }
    }
}
