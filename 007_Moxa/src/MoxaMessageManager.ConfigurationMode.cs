/*
 * Runs a configuration session on the MOXA console: constructing it logs in, Send plays a
 * message's steps against the device, and Dispose saves or quits. Each step goes out as ASCII text
 * plus a carriage return, and its reply feeds the message's verification or response.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using IO;
using IO.Exceptions;
using Moxa.Messages;

namespace Moxa
{
    public partial class MoxaMessageManager
    {
        public class ConfigurationMode : IDisposable
        {
            private readonly MoxaMessageManager _moxaMessageManager;

            public bool DoSave { get; set; } = false;

            public ConfigurationMode(MoxaMessageManager messageManager)
            {
                _moxaMessageManager = messageManager;

                //Login
                for (int i = 0; i < 6; i++)
                {
                    // Up to six attempts each send a fresh Login, with an exception counting as
                    // failure; a one-second pause follows every failure, the sixth included,
                    // before the exception.
                    try
                    {
                        if (Send(new Login(_moxaMessageManager._login, _moxaMessageManager._password), DefaultTimeout).Response.success)
                            return;
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                }
                throw new SendMessageException("Could not connect to the MOXA.");
            }

            public Msg Send<Msg>(Msg message, int timeout = 1000) where Msg : IMoxaMessage
            {
                var lastMessage = message.Messages.LastOrDefault();
                try
                {
                    foreach (var msgStruct in message.Messages)
                    {
                        var response = _moxaMessageManager.Send(Encoding.ASCII.GetBytes($"{msgStruct.Message}\r"), msgStruct.ExpectedPattern, TimeSpan.FromMilliseconds(timeout), 1).Result;
                        // Any step whose text and pattern equal the last step's goes to
                        // SetResponse; the others go to SetVerified, each overwriting the previous
                        // outcome.
                        if (lastMessage.Equal(msgStruct)) //Set Response
                            message.SetResponse(response);
                        else //Verify Response
                            message.SetVerified(response);
                    }
                }
                catch (Exception)
                {
                    // Null becomes an empty span here, which the Set and Save messages read as
                    // failure.
                    message.SetResponse(null); //Set Response with exception
                }

                if (!message.BackToMainMenu) return message;
                try
                {
                    // This reply is not waited on; after the pause, "m" is sent and the main menu
                    // awaited, and errors here leave the message's result unchanged.
                    _moxaMessageManager.Send(Encoding.ASCII.GetBytes($"\r"), lastMessage.ExpectedPattern, TimeSpan.FromMilliseconds(DefaultTimeout), 1);
                    Thread.Sleep(TimeSpan.FromMilliseconds(1000.0));
                    _moxaMessageManager.Send(Encoding.ASCII.GetBytes($"m\r"), ExpectedPatternTypes.MainMenuPattern, TimeSpan.FromMilliseconds(DefaultTimeout), 1).Wait();
                }
                catch (Exception)
                {
                }
                return message;
            }

            public void Dispose()
            {
                if (DoSave)
                    Send(new Save(true), 4000);
                else
                    Send(new Quit(), DefaultTimeout);
            }
        }
    }
}
