// Stands in for Plugin.Messaging (phone dialer, SMS and e-mail composer). Nothing leaves the
// device: each call, message and e-mail started is recorded in MessagingStandIn.Log.
using System;
using System.Collections.Generic;

namespace Plugin.Messaging
{
	/// <summary>Calls, messages and e-mails the app started; read by the host and the tests.</summary>
	public static class MessagingStandIn
	{
		static readonly object _lock = new object();
		static readonly List<string> _log = new List<string>();

		/// <summary>"call &lt;number&gt;", "sms &lt;number&gt;", "email &lt;address&gt;", newest last.</summary>
		public static IReadOnlyList<string> Log
		{
			get { lock (_lock) return _log.ToArray(); }
		}

		internal static void Add(string entry)
		{
			lock (_lock) _log.Add(entry);
		}
	}

	/// <summary>The messaging services of the device.</summary>
	public static class MessagingPlugin
	{
		public static IPhoneCallTask PhoneDialer { get; } = new StandInMessaging();

		public static ISmsTask SmsMessenger { get; } = (StandInMessaging)PhoneDialer;

		public static IEmailTask EmailMessenger { get; } = (StandInMessaging)PhoneDialer;
	}

	/// <summary>Phone dialer.</summary>
	public interface IPhoneCallTask
	{
		bool CanMakePhoneCall { get; }

		/// <summary>Opens the dialer on the number.</summary>
		void MakePhoneCall(string number);
	}

	/// <summary>SMS composer.</summary>
	public interface ISmsTask
	{
		bool CanSendSms { get; }

		/// <summary>Opens the SMS composer to the recipient.</summary>
		void SendSms(string recipient);
	}

	/// <summary>E-mail composer.</summary>
	public interface IEmailTask
	{
		bool CanSendEmail { get; }

		/// <summary>Opens the e-mail composer to the address.</summary>
		void SendEmail(string to);
	}

	/// <summary>Records each request in <see cref="MessagingStandIn.Log"/>.</summary>
	internal sealed class StandInMessaging : IPhoneCallTask, ISmsTask, IEmailTask
	{
		public bool CanMakePhoneCall => true;

		public bool CanSendSms => true;

		public bool CanSendEmail => true;

		public void MakePhoneCall(string number)
		{
			MessagingStandIn.Add("call " + Required(number, nameof(number)));
		}

		public void SendSms(string recipient)
		{
			MessagingStandIn.Add("sms " + Required(recipient, nameof(recipient)));
		}

		public void SendEmail(string to)
		{
			MessagingStandIn.Add("email " + Required(to, nameof(to)));
		}

		static string Required(string value, string name)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new ArgumentException("A value is required.", name);
			}
			return value;
		}
	}
}
