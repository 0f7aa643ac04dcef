using System;
namespace PavementMarkingTool
{
    /// <summary>
    /// IMessageGenerator acts as the Strategy interface.
    /// It declares operations common to all supported versions of some algorithm.
    /// </summary>
    public interface IMessageGenerator
    {
        void SendMessage(string message);

        void SendExceptionMessage(Exception ex);

    }

    /// <summary>
    /// The MessageGenerator acts as the Context.
    /// Each concrete action.SendMessage type lets you swap algorithms within a context.
    /// </summary>

    public class MessageGenerator
    {
        private IMessageGenerator action;
        /// <summary>
        /// The concrete strategy is fixed at construction; both send methods forward to it without
        /// a null check.
        /// </summary>
        public MessageGenerator(IMessageGenerator concreteAction)
        {
            this.action = concreteAction;
        }

        public void SendMessageToUser(string message)
        {
            this.action.SendMessage(message);
        }

        public void SendExceptionToUser(Exception ex)
        {
            this.action.SendExceptionMessage(ex);
        }
    }
}
