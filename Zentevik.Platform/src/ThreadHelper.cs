/*
 * Starts named background threads that run a handler with one argument through MyThread.DoTask,
 * and wraps sleeping and delaying in overridable methods. Handler and argument travel to the new
 * thread packed in a ParameterizedThreadStartWrapper, since a ParameterizedThreadStart receives a
 * single object.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform {

	internal class ParameterizedThreadStartWrapper
	{
		private MethodInvokerEventHandler<object> _handler;
		private object _data;

		public MethodInvokerEventHandler<object> Handler
		{
			get
			{
				return _handler;
			}
			set
			{
				_handler = value;
			}
		}

		public object Data
		{
			get
			{
				return _data;
			}
			set
			{
				_data = value;
			}
		}
	}

    public class ThreadHelper : IComponentResolvable
	{
		private void OnParameterizedThreadMethod(object obj)
		{
			var pswrapper = ((ParameterizedThreadStartWrapper)obj);

			MyThread.DoTask<object>(pswrapper.Handler, pswrapper.Data);
		}

		public virtual Thread Start(string name, MethodInvokerEventHandler ts)
		{
			// A parameterless handler is adapted to the one-argument form and given null data.
			return Start(name, o => ts(), null);
		}

		public virtual Thread Start(string name, MethodInvokerEventHandler<object> pts, object obj)
		{
			var wrapper = new ParameterizedThreadStartWrapper();
			wrapper.Data = obj;
			wrapper.Handler = pts;

			var thread = new Thread((ParameterizedThreadStart) OnParameterizedThreadMethod);
			// A background thread does not keep the process alive once foreground threads end.
			thread.IsBackground = true;
			thread.Name = name;
			thread.Start(wrapper);
			return thread;
		}

		public virtual Thread Start(string name, MethodInvokerEventHandler<object> pts, object obj, ApartmentState state)
		{
			var wrapper = new ParameterizedThreadStartWrapper();
			wrapper.Data = obj;
			wrapper.Handler = pts;

			var thread = new Thread((ParameterizedThreadStart)OnParameterizedThreadMethod);
			thread.IsBackground = true;
			thread.Name = name;
			// Note: For the cloud-bridge we do not need the UI process, hence can be ignored.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// The apartment state must be set before Start, and only on Windows; elsewhere the
				// requested state is ignored.
				thread.SetApartmentState(state);
			}
			thread.Start(wrapper);
			return thread;
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification="Sleep follows common convention")]
		public virtual void Sleep(int timeInMilliseconds)
		{
			Thread.Sleep(timeInMilliseconds);
		}

		public virtual Task Wait(int time)
		{
			// Unlike Sleep, returns a task that completes after the delay without blocking the
			// caller.
			return Task.Delay(time);
		}
	}


}
