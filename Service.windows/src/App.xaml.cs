using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;

namespace Service.windows
{
    /// <summary>
    /// App
    /// </summary>
    public class App : Application, IComponentConnector
    {
        private bool _contentLoaded;

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
	        StartupUri =
		        new Uri("pack://application:,,,/Service.windows.ui.wpf;component/MainWindow.xaml",
			        UriKind.Absolute);

            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            var resourceLocater = new Uri("/Service.windows;component/app.xaml", UriKind.Relative);
            LoadComponent(this, resourceLocater);
        }

		/// <summary>
		/// Connect
		/// </summary>
		[DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
    }
}
