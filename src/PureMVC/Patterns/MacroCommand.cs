/*
 * Runs a series of commands as one: subclasses register command types in InitializeMacroCommand,
 * which the constructor calls. Execute creates each type in order through its parameterless
 * constructor, runs it with the same notification, and removes it, so the list is empty
 * afterwards. Types that are not ICommand are created and skipped.
 */
using System;
using System.Collections.Generic;

using PureMVC.Interfaces;

namespace PureMVC.Patterns
{

    public class MacroCommand : Notifier, ICommand, INotifier
    {
        private IList<Type> m_subCommands;

        public MacroCommand()
        {
            m_subCommands = new List<Type>();
            // This virtual call runs before any derived constructor body, so overrides cannot rely
            // on fields that the derived constructor sets.
            InitializeMacroCommand();
        }
        public virtual void Execute(INotification notification)
        {
            while (m_subCommands.Count > 0)
            {
                object commandInstance = Activator.CreateInstance(m_subCommands[0]);
                if (commandInstance is ICommand)
                {
                    ((ICommand)commandInstance).Execute(notification);
                }
                // Removal empties the list, so a second Execute on the same instance runs nothing.
                m_subCommands.RemoveAt(0);
            }
        }

        protected virtual void InitializeMacroCommand()
        {
        }

        protected void AddSubCommand(Type commandType)
        {
            m_subCommands.Add(commandType);
        }
    }
}
