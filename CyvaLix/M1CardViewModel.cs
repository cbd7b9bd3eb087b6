/*
 * Exposes one M1Card's contact data as four bindable commands: dial, text, email and directions.
 * Each command is built on the first read of its property and cached in a backing field, so later
 * reads return the same instance. The dial, SMS and email handlers do nothing when the phone
 * number or email is blank, or when the device reports it can't do the action. Directions opens a
 * maps URL built from the card's address.
 */
using System.Threading.Tasks;
using System;
using CyvaLix.DataObjects;
using Xamarin.Forms;
using Plugin.Messaging;
using CyvaLix.Views;
using CyvaLix.Resources;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using System.Net;

namespace CyvaLix
{
    public class M1CardViewModel
    {
        public M1Card M1Card { get; private set; }

        public M1CardViewModel(M1Card m1Card)
        {
            // M1Card is set only here, so every command acts on the card passed in. A null card
            // makes the first handler that reads it throw.
            this.M1Card = m1Card;
        }

        #region Commands

        Command _DialNumberCommand;
        public Command DialNumberCommand
        {
            get { return _DialNumberCommand ?? (_DialNumberCommand = new Command(ExecuteDialNumberCommand)); }
        }

        void ExecuteDialNumberCommand()
        {

            if (string.IsNullOrWhiteSpace(M1Card.PhoneNumber))
            {
                return;
            }

            var phoneDialer = MessagingPlugin.PhoneDialer;
            if (phoneDialer.CanMakePhoneCall)
            {
                phoneDialer.MakePhoneCall(M1Card.PhoneNumber);
            }
        }

        Command _MessageNumberCommand;
        public Command MessageNumberCommand
        {
            get { return _MessageNumberCommand ?? (_MessageNumberCommand = new Command(ExecuteMessageNumberCommand)); }
        }

        void ExecuteMessageNumberCommand()
        {
            if (string.IsNullOrWhiteSpace(M1Card.PhoneNumber))
            {
                return;
            }

            var smsMessanger = MessagingPlugin.SmsMessenger;
            if (smsMessanger.CanSendSms)
            {
                smsMessanger.SendSms(M1Card.PhoneNumber);
            }
        }

        Command _EmailCommand;
        public Command EmailCommand
        {
            get { return _EmailCommand ?? (_EmailCommand = new Command(ExecuteEmailCommand)); }
        }

        void ExecuteEmailCommand()
        {
            if (string.IsNullOrWhiteSpace(M1Card.Email))
            {
                return;
            }

            var eMailMessenger = MessagingPlugin.EmailMessenger;
            if (eMailMessenger.CanSendEmail)
            {
                eMailMessenger.SendEmail(M1Card.Email);
            }
        }

        Command _GetDirectionsCommand;
        public Command GetDirectionsCommand
        {
            get { return _GetDirectionsCommand ?? (_GetDirectionsCommand = new Command(async () => await ExecuteGetDirectionsCommand())); }
        }

        async Task ExecuteGetDirectionsCommand()
        {
            // Pressing on the Address will take user to native map application
            Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(M1Card.Address))));
        }
        #endregion
    }
}
