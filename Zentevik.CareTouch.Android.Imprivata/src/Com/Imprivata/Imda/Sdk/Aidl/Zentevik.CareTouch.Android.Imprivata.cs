/*
 * Binder IPC bindings for two AIDL interfaces: an event callback and an identity service. Each
 * abstract Stub derives from Binder and is subclassed to implement the receiving side. Its
 * OnTransact picks a branch by transaction code, reads the arguments from the incoming Parcel,
 * calls the abstract method and writes the reply. The nested Proxy wraps a remote IBinder and does
 * the mirror image: it writes the interface token and arguments in the same order, calls Transact
 * with the matching code, rethrows any remote exception and reads the reply. AsInterface chooses
 * between the local object and a new Proxy, and both ends must agree on descriptor, codes and
 * field order.
 */
using Android.Runtime;

namespace Com.Imprivata.Imda.Sdk.Aidl
{
	/// <summary>
	/// Receiving side of the event callback; a subclass supplies OnEvent, and its binder is what a
	/// client hands to SubscribeForMdaEvents so the service can call back into it.
	/// </summary>
	public abstract class IMdaEventCallbackStub : Android.OS.Binder, Android.OS.IInterface, Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable, IMdaEventCallback
	{
		/// <summary>
		/// Both ends must use exactly this string: the Proxy writes it as the interface token,
		/// EnforceInterface checks it, and it answers the framework's descriptor query.
		/// </summary>
		private const string descriptor = "com.imprivata.imda.sdk.aidl.IMdaEventCallback";
		/// <summary>
		/// Transaction codes are part of the wire contract; OnTransact and Proxy.OnEvent must use
		/// the same number.
		/// </summary>
		internal const int TransactionOnEvent = 1;

		public abstract void OnEvent(int eventId);

		public IMdaEventCallbackStub()
		{
			// Registering this object under the descriptor lets QueryLocalInterface in the same
			// process return it directly instead of a Proxy.
			AttachInterface(this, descriptor);
		}

		/// <summary>
		/// Returns null for a null binder, the object itself when the binder lives in this process
		/// (so calls are direct method calls), and otherwise a Proxy that sends every call through
		/// Transact.
		/// </summary>
		public static IMdaEventCallback AsInterface(Android.OS.IBinder obj)
		{
			if (obj == null)
			{
				return null;
			}
			Android.OS.IInterface iin = obj.QueryLocalInterface(descriptor);
			// The type test keeps a local interface of some other type, registered under the same
			// descriptor, from being returned; such a binder falls through to a Proxy.
			if (iin != null && iin is IMdaEventCallback)
			{
				return (IMdaEventCallback)iin;
			}
			return new IMdaEventCallbackStub.Proxy(obj);
		}

		public Android.OS.IBinder AsBinder()
		{
			return this;
		}

		protected override bool OnTransact(int code, Android.OS.Parcel data, Android.OS.Parcel reply, int flags)
		{
			// Code 1 is TransactionOnEvent.
			if (code == 1)
			{
				// The token comes before the arguments in the parcel, so it must be checked first;
				// EnforceInterface throws if the caller wrote a different descriptor.
				data.EnforceInterface(descriptor);
				int eventId = data.ReadInt();
				this.OnEvent(eventId);
				// The no-exception header has to be written before any payload, because the Proxy
				// calls ReadException before reading anything else.
				reply.WriteNoException();
				reply.WriteInt(eventId);
				return true;
			}
			// InterfaceTransaction is the framework's request for the descriptor; it carries no
			// interface token, so none is enforced here.
			if (code == Android.OS.Binder.InterfaceTransaction)
			{
				reply.WriteString(descriptor);
				return true;
			}
			// Codes not handled above are passed to the base Binder, which deals with the
			// framework codes it knows.
			return base.OnTransact(code, data, reply, flags);
		}

		public class Proxy : Java.Lang.Object, IMdaEventCallback, Android.OS.IInterface, Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
		{
			/// <summary>
			/// Binder of the other end; every Proxy call is marshalled through it.
			/// </summary>
			private Android.OS.IBinder remote;

			public Proxy(Android.OS.IBinder remote)
			{
				this.remote = remote;
			}

			public Android.OS.IBinder AsBinder()
			{
				return this.remote;
			}

			public string GetInterfaceDescriptor()
			{
				return IMdaEventCallbackStub.descriptor;
			}

			public void OnEvent(int eventId)
			{
				// Parcels come from a shared pool via Obtain, so they are handed back with Recycle
				// in the finally block even when Transact or ReadException throws.
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				try
				{
					_data.WriteInterfaceToken(IMdaEventCallbackStub.descriptor);
					_data.WriteInt(eventId);
					// Flags 0 makes a blocking two-way call: Transact returns only after the
					// remote OnTransact has filled the reply parcel.
					this.remote.Transact(IMdaEventCallbackStub.TransactionOnEvent, _data, _reply, 0);
					// ReadException rethrows an exception the remote side wrote in place of the
					// no-exception header.
					_reply.ReadException();
				}
				finally
				{
					_data.Recycle();
				}
			}
		}
	}

	/// <summary>
	/// Receiving side of the identity service; a subclass implements the thirteen abstract
	/// operations and OnTransact unmarshals each call onto them.
	/// </summary>
	public abstract class IMdaIdentityServiceStub : Android.OS.Binder, Android.OS.IInterface, Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable, IMdaIdentityService
	{
		private const string descriptor = "com.imprivata.imda.sdk.aidl.IMdaIdentityService";
		/// <summary>
		/// Codes run 1 to 13 in declaration order; each switch case and each Proxy method must use
		/// the constant for its own operation, or calls land on the wrong method.
		/// </summary>
		internal const int TransactionGetServerApiVersion = 1;
		internal const int TransactionLog = 2;
		internal const int TransactionGetMdaState = 3;
		internal const int TransactionGetUserIdentity = 4;
		internal const int TransactionSubscribeForMdaEvents = 5;
		internal const int TransactionUnsubscribeFromMdaEvents = 6;
		internal const int TransactionGetUserCredentials = 7;
		internal const int TransactionCheckCanSetUserCredentials = 8;
		internal const int TransactionSetUserCredentials = 9;
		internal const int TransactionGetUserCredentialsBundle = 10;
		internal const int TransactionOpenCriticalAlarmSession = 11;
		internal const int TransactionActivateCriticalAlarmSession = 12;
		internal const int TransactionCloseCriticalAlarmSession = 13;

		public abstract long GetServerApiVersion();
		public abstract void Log(int severityId, string message);
		public abstract long GetMdaState();
		public abstract JavaDictionary GetUserIdentity();
		public abstract long SubscribeForMdaEvents(IMdaEventCallback callback);
		public abstract long UnsubscribeFromMdaEvents(IMdaEventCallback callback);
		public abstract long GetUserCredentials(JavaList credentialFields, JavaDictionary credentials);
		public abstract long CheckCanSetUserCredentials();
		public abstract long SetUserCredentials(JavaDictionary credentials);
		public abstract long GetUserCredentialsBundle(JavaList credentialFields, Android.OS.Bundle credentials);
		public abstract long OpenCriticalAlarmSession(Android.OS.Bundle output);
		public abstract long ActivateCriticalAlarmSession(string sessionUuid);
		public abstract long CloseCriticalAlarmSession(string sessionUuid);

		/// <summary>
		/// As with the callback stub, this makes in-process lookups through AsInterface return the
		/// object itself.
		/// </summary>
		public IMdaIdentityServiceStub()
		{
			AttachInterface(this, descriptor);
		}

		public static IMdaIdentityService AsInterface(Android.OS.IBinder obj)
		{
			if (obj == null)
			{
				return null;
			}
			Android.OS.IInterface iin = obj.QueryLocalInterface(descriptor);
			if (iin != null && iin is IMdaIdentityService)
			{
				return (IMdaIdentityService)iin;
			}
			return new IMdaIdentityServiceStub.Proxy(obj);
		}

		public Android.OS.IBinder AsBinder()
		{
			return this;
		}

		/// <summary>
		/// Each case reads arguments in the order the matching Proxy method wrote them, and writes
		/// reply values in the order the Proxy reads them.
		/// </summary>
		protected override bool OnTransact(int code, Android.OS.Parcel data, Android.OS.Parcel reply, int flags)
		{
			switch (code)
			{
				case TransactionGetServerApiVersion:
				{
					data.EnforceInterface(descriptor);
					long result = this.GetServerApiVersion();
					reply.WriteNoException();
					reply.WriteLong(result);
					return true;
				}
				case TransactionLog:
				{
					data.EnforceInterface(descriptor);
					// The order int then string must match Proxy.Log, which writes severityId and
					// then message.
					int _arg0 = data.ReadInt();
					string _arg1 = data.ReadString();
					this.Log(_arg0, _arg1);
					reply.WriteNoException();
					reply.WriteInt(_arg0);
					return true;
				}
				case TransactionGetMdaState:
				{
					data.EnforceInterface(descriptor);
					long result = this.GetMdaState();
					reply.WriteNoException();
					reply.WriteLong(result);
					return true;
				}
				case TransactionGetUserIdentity:
				{
					data.EnforceInterface(descriptor);
					JavaDictionary result = this.GetUserIdentity();
					reply.WriteNoException();
					// WriteMap serializes the dictionary; Proxy.GetUserIdentity reads it back with
					// ReadHashMap.
					reply.WriteMap(result);
					return true;
				}
				case TransactionSubscribeForMdaEvents:
				{
					data.EnforceInterface(descriptor);
					// The caller sent the callback as a binder; AsInterface turns it into a Proxy,
					// so the implementation can later call OnEvent across processes, or into the
					// object itself when the caller is in this process. A null binder gives a null
					// callback.
					IMdaEventCallback _arg0 = IMdaEventCallbackStub.AsInterface(data.ReadStrongBinder());
					long result = this.SubscribeForMdaEvents(_arg0);
					reply.WriteNoException();
					reply.WriteLong(result);
					// The callback's binder follows the result in the reply;
					// Proxy.SubscribeForMdaEvents reads only the long.
					reply.WriteStrongBinder(_arg0 != null ? ((Android.OS.IInterface)_arg0).AsBinder() : null);
					return true;
				}
				case TransactionUnsubscribeFromMdaEvents:
				{
					data.EnforceInterface(descriptor);
					IMdaEventCallback _arg0 = IMdaEventCallbackStub.AsInterface(data.ReadStrongBinder());
					long result = this.UnsubscribeFromMdaEvents(_arg0);
					reply.WriteNoException();
					reply.WriteLong(result);
					reply.WriteStrongBinder(_arg0 != null ? ((Android.OS.IInterface)_arg0).AsBinder() : null);
					return true;
				}
				case TransactionGetUserCredentials:
				{
					data.EnforceInterface(descriptor);
					// CreateStringArrayList reads the list that the Proxy wrote with
					// WriteStringList.
					Android.Runtime.JavaList _arg0 = (Android.Runtime.JavaList)data.CreateStringArrayList();
					// The map is an in-out argument: the implementation may fill it, and it is
					// written back after the result so the Proxy can copy the entries into the
					// caller's dictionary.
					Android.Runtime.JavaDictionary _arg1 = (Android.Runtime.JavaDictionary)data.ReadHashMap(new Zentevik.CareTouch.Android.Imprivata.MyClassLoader());
					long result = this.GetUserCredentials(_arg0, _arg1);
					reply.WriteNoException();
					reply.WriteLong(result);
					// Written after the long, matching the Proxy's ReadLong followed by ReadMap.
					reply.WriteMap(_arg1);
					return true;
				}
				case TransactionCheckCanSetUserCredentials:
				{
					data.EnforceInterface(descriptor);
					long result = this.CheckCanSetUserCredentials();
					reply.WriteNoException();
					reply.WriteLong(result);
					return true;
				}
				case TransactionSetUserCredentials:
				{
					data.EnforceInterface(descriptor);
					Android.Runtime.JavaDictionary _arg0 = (Android.Runtime.JavaDictionary)data.ReadHashMap(new Zentevik.CareTouch.Android.Imprivata.MyClassLoader());
					long result = this.SetUserCredentials(_arg0);
					reply.WriteNoException();
					reply.WriteLong(result);
					return true;
				}
				case TransactionGetUserCredentialsBundle:
				{
					data.EnforceInterface(descriptor);
					Android.Runtime.JavaList _arg0 = (Android.Runtime.JavaList)data.CreateStringArrayList();
					Android.OS.Bundle _arg1;
					// A bundle travels as a presence flag: nonzero followed by the bundle's
					// contents, or 0 alone for null, mirroring Proxy.GetUserCredentialsBundle.
					if ((data.ReadInt() != 0))
					{
						_arg1 = (Android.OS.Bundle)Android.OS.Bundle.Creator.CreateFromParcel(data);
					}
					else
					{
						_arg1 = null;
					}
					// The bundle is in-out as well; after the call it is written back with the
					// same flag scheme so the Proxy can load it into the caller's bundle.
					long result = this.GetUserCredentialsBundle(_arg0, _arg1);
					reply.WriteNoException();
					reply.WriteLong(result);
					if ((_arg1 != null))
					{
						reply.WriteInt(1);
						_arg1.WriteToParcel(reply, 0);
					}
					else
					{
						reply.WriteInt(0);
					}
					return true;
				}
				case TransactionOpenCriticalAlarmSession:
				{
					data.EnforceInterface(descriptor);
					Android.OS.Bundle _arg0;
					// Same flag scheme as above: for example, a Proxy given a null output writes
					// 0, and the implementation receives null.
					if ((data.ReadInt() != 0))
					{
						_arg0 = (Android.OS.Bundle)Android.OS.Bundle.Creator.CreateFromParcel(data);
					}
					else
					{
						_arg0 = null;
					}
					long result = this.OpenCriticalAlarmSession(_arg0);
					reply.WriteNoException();
					reply.WriteLong(result);
					// The output bundle is sent back after the result; the Proxy reads the flag
					// and loads the contents into the bundle it was given.
					if ((_arg0 != null))
					{
						reply.WriteInt(1);
						_arg0.WriteToParcel(reply, 0);
					}
					else
					{
						reply.WriteInt(0);
					}
					return true;
				}
				case TransactionActivateCriticalAlarmSession:
				{
					data.EnforceInterface(descriptor);
					// The session id is sent as a plain string; it is echoed after the result, and
					// the Proxy reads only the long.
					string _arg0 = data.ReadString();
					long result = this.ActivateCriticalAlarmSession(_arg0);
					reply.WriteNoException();
					reply.WriteLong(result);
					reply.WriteString(_arg0);
					return true;
				}
				case TransactionCloseCriticalAlarmSession:
				{
					data.EnforceInterface(descriptor);
					string _arg0 = data.ReadString();
					long result = this.CloseCriticalAlarmSession(_arg0);
					reply.WriteNoException();
					reply.WriteLong(result);
					reply.WriteString(_arg0);
					return true;
				}
				// Answers the framework's descriptor query, as in the callback stub.
				case Android.OS.Binder.InterfaceTransaction:
				{
					reply.WriteString(descriptor);
					return true;
				}
			}
			return base.OnTransact(code, data, reply, flags);
		}

		/// <summary>
		/// Caller side of the identity service; each method packs its arguments into a pooled
		/// parcel, performs a blocking Transact with the matching code and unpacks the reply.
		/// </summary>
		public class Proxy : Java.Lang.Object, IMdaIdentityService, Android.OS.IInterface, Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
		{
			private Android.OS.IBinder remote;

			public Proxy(Android.OS.IBinder remote)
			{
				this.remote = remote;
			}

			public Android.OS.IBinder AsBinder()
			{
				return this.remote;
			}

			public string GetInterfaceDescriptor()
			{
				return IMdaIdentityServiceStub.descriptor;
			}

			/// <summary>
			/// The argument-less methods send only the interface token and read back a single long.
			/// </summary>
			public long GetServerApiVersion()
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					remote.Transact(IMdaIdentityServiceStub.TransactionGetServerApiVersion, _data, _reply, 0);
					_reply.ReadException();
					// The long can be read only after ReadException has consumed the header that
					// the stub wrote ahead of it.
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public void Log(int severityId, string message)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					_data.WriteInt(severityId);
					_data.WriteString(message);
					remote.Transact(IMdaIdentityServiceStub.TransactionLog, _data, _reply, 0);
					_reply.ReadException();
				}
				finally
				{
					_data.Recycle();
				}
			}

			public long GetMdaState()
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					remote.Transact(IMdaIdentityServiceStub.TransactionGetMdaState, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public JavaDictionary GetUserIdentity()
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				JavaDictionary _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					remote.Transact(IMdaIdentityServiceStub.TransactionGetUserIdentity, _data, _reply, 0);
					_reply.ReadException();
					// ReadHashMap takes a new MyClassLoader as its class loader argument, and the
					// map it returns is cast to JavaDictionary.
					_result = (JavaDictionary)_reply.ReadHashMap(new Zentevik.CareTouch.Android.Imprivata.MyClassLoader());
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long SubscribeForMdaEvents(IMdaEventCallback callback)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					// The callback is sent as its binder; for a subclass of IMdaEventCallbackStub,
					// AsBinder returns the object itself, so the service's later OnEvent calls
					// arrive at that object's OnTransact. A null callback is sent as a null
					// binder.
					_data.WriteStrongBinder(callback != null ? ((Android.OS.IInterface)callback).AsBinder() : null);
					remote.Transact(IMdaIdentityServiceStub.TransactionSubscribeForMdaEvents, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long UnsubscribeFromMdaEvents(IMdaEventCallback callback)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					// The callback must be sent as the same binder that was subscribed for the
					// service to match it, since only the binder crosses the process boundary.
					_data.WriteStrongBinder(callback != null ? ((Android.OS.IInterface)callback).AsBinder() : null);
					remote.Transact(IMdaIdentityServiceStub.TransactionUnsubscribeFromMdaEvents, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long GetUserCredentials(JavaList credentialFields, JavaDictionary credentials)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				var list = new System.Collections.Generic.List<string>();
				foreach (var fld in credentialFields)
					list.Add(fld.ToString());
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					// The string list goes before the map, the order in which the stub reads with
					// CreateStringArrayList and then ReadHashMap.
					_data.WriteStringList(list);
					_data.WriteMap(credentials);
					remote.Transact(IMdaIdentityServiceStub.TransactionGetUserCredentials, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
					// ReadMap puts the entries the service wrote back into the caller's
					// credentials dictionary in place, so the requested values come back through
					// the argument while the long is returned separately.
					_reply.ReadMap(credentials, new Zentevik.CareTouch.Android.Imprivata.MyClassLoader());
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long CheckCanSetUserCredentials()
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					remote.Transact(IMdaIdentityServiceStub.TransactionCheckCanSetUserCredentials, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long SetUserCredentials(JavaDictionary credentials)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					_data.WriteMap(credentials);
					remote.Transact(IMdaIdentityServiceStub.TransactionSetUserCredentials, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long GetUserCredentialsBundle(JavaList credentialFields, Android.OS.Bundle credentials)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				// A JavaList holds objects, so the field names are copied to strings, as in
				// GetUserCredentials.
				var list = new System.Collections.Generic.List<string>();
				foreach (var fld in credentialFields)
					list.Add(fld.ToString());
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					_data.WriteStringList(list);
					if ((credentials != null))
					{
						_data.WriteInt(1);
						credentials.WriteToParcel(_data, 0);
					}
					else
					{
						_data.WriteInt(0);
					}
					remote.Transact(IMdaIdentityServiceStub.TransactionGetUserCredentialsBundle, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
					// A nonzero flag means the stub wrote a bundle; ReadFromParcel loads it into
					// the caller's credentials bundle in place rather than creating a new one.
					if ((0 != _reply.ReadInt()))
					{
						credentials.ReadFromParcel(_reply);
					}
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long OpenCriticalAlarmSession(Android.OS.Bundle output)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					// For example, a non-null output bundle is sent as 1 followed by its contents,
					// so the service can read it and also fill it.
					if ((output != null))
					{
						_data.WriteInt(1);
						output.WriteToParcel(_data, 0);
					}
					else
					{
						_data.WriteInt(0);
					}
					remote.Transact(IMdaIdentityServiceStub.TransactionOpenCriticalAlarmSession, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
					// After the long, the stub sends 1 and the bundle contents when it had a
					// bundle; those contents are loaded into the caller's output object.
					if ((0 != _reply.ReadInt()))
					{
						output.ReadFromParcel(_reply);
					}
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long ActivateCriticalAlarmSession(string sessionUuid)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					// The stub reads this with ReadString and passes it unchanged to
					// ActivateCriticalAlarmSession.
					_data.WriteString(sessionUuid);
					remote.Transact(IMdaIdentityServiceStub.TransactionActivateCriticalAlarmSession, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}

			public long CloseCriticalAlarmSession(string sessionUuid)
			{
				Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
				Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
				long _result;
				try
				{
					_data.WriteInterfaceToken(IMdaIdentityServiceStub.descriptor);
					// Same layout as activation: token, session id, then one long and the echoed
					// id in the reply, of which only the long is read.
					_data.WriteString(sessionUuid);
					remote.Transact(IMdaIdentityServiceStub.TransactionCloseCriticalAlarmSession, _data, _reply, 0);
					_reply.ReadException();
					_result = _reply.ReadLong();
				}
				finally
				{
					_reply.Recycle();
					_data.Recycle();
				}
				return _result;
			}
		}
	}
}
