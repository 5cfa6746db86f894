using System.Collections.Generic;
using System.Windows.Input;

namespace QuameLix.Services
{
    public class SwitchViewMediatorService : ISwitchViewMediatorService
    {
        /// <summary>
        /// Holds each registered command once at most, because Register skips duplicates; ChangeTo
        /// walks them in registration order.
        /// </summary>
        List<ICommand> commands = new List<ICommand>();

        /// <summary>
        /// Offers the name to every registered command, and each whose CanExecute accepts it runs,
        /// so zero, one or several commands may act on one call.
        /// </summary>
        public void ChangeTo(string name)
        {
            foreach (ICommand command in commands)
            {
                if (command.CanExecute(name))
                {
                    command.Execute(name);
                }
            }
        }

        public void Register(ICommand command)
        {
            if (!commands.Contains(command))
            {
                commands.Add(command);
            }
        }

        /// <summary>
        /// Removing a command that was never registered does nothing.
        /// </summary>
        public void Unregister(ICommand command)
        {
            if (commands.Contains(command))
            {
                commands.Remove(command);
            }
        }
    }
}
