using System;
using System.IO;
using System.Windows;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    using Cmd = FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>;

    public static partial class Program
    {
        /// <summary>
        /// Creates the WPF application and the main window, and runs the Elmish loop on it:
        /// messages sent from background work are handed to the window's thread, and each update
        /// rebuilds the window from the model. Closing the window asks to exit first.
        /// </summary>
        [STAThread]
        public static int Main(string[] argv)
        {
            var app = new Application();
            var window = new Window { Width = 1100, Height = 750 };
            DatasetManagement.startOnWindowThread(new System.Windows.Threading.DispatcherSynchronizationContext(window.Dispatcher));
            var appCtx = new Types.ApplicationContext(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Da"));
            FSharpFunc<Msg, Unit> dispatch = null;
            bool shutDown = false;

            var program = ProgramModule.mkProgram(
                FSharpFunc<Unit, Tuple<Model, Cmd>>.FromConverter(_ => init(appCtx)),
                FuncConvert.FromFunc<Msg, Model, Tuple<Model, Cmd>>(update),
                FuncConvert.FromFunc<Model, FSharpFunc<Msg, Unit>, Unit>((model, send) =>
                {
                    dispatch = send;
                    shutDown = model.shutDown;
                    Views.MainView.render(window, model, msg => send.Invoke(msg));
                    return null;
                }));
            program = ProgramModule.withSyncDispatch(
                FSharpFunc<FSharpFunc<Msg, Unit>, FSharpFunc<Msg, Unit>>.FromConverter(send =>
                    FSharpFunc<Msg, Unit>.FromConverter(msg =>
                    {
                        window.Dispatcher.Invoke(() => send.Invoke(msg));
                        return null;
                    })),
                program);

            // Files and folders dropped on the window go to the dataset dialog (ignored while it is closed).
            window.AllowDrop = true;
            window.Drop += (_, e) =>
            {
                if (dispatch != null && e.Data.GetData(DataFormats.FileDrop) is string[] paths)
                {
                    dispatch.Invoke(Msg.NewDatasetManagement(DatasetManagement.Msg.NewDropFiles(paths)));
                }
            };
            window.Closing += (_, e) =>
            {
                if (!shutDown && dispatch != null)
                {
                    e.Cancel = true;
                    dispatch.Invoke(Msg.Exit);
                }
            };
            ProgramModule.run(program);
            return app.Run(window);
        }
    }
}
