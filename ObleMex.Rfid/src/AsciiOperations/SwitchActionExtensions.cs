/*
 * Maps trigger index 1 to the switch single press and index 2 to the double press. It sets
 * actions, builds user-action commands and tagged command lines, and gives an AsciiResponder a
 * command line to match. Every helper throws ArgumentOutOfRangeException for any other index.
 */
namespace ObleMex.Rfid.AsciiOperations
{
    using AsciiProtocol.Commands;
    using System;
    using AsciiProtocol;
    
    public static class SwitchActionExtensions
    {
        /// <summary>
        /// Returns the same command, so calls can be chained to set both presses.
        /// </summary>
        public static SwitchActionCommand SetAction(this SwitchActionCommand command, int triggerIndex, SwitchAction action)
        {
            if (triggerIndex == 1)
            {
                command.SinglePressAction = action;
            }
            else if (triggerIndex == 2)
            {
                command.DoublePressAction = action;
            }
            else
            {
                throw new ArgumentOutOfRangeException("triggerIndex");
            }

            return command;
        }

        /// <summary>
        /// Returns a different command class for each press; the command line is stored as the user
        /// action for that press.
        /// </summary>
        public static AsciiCommandBase SwitchPressUserAction(this int triggerIndex, string triggerCommandLine)
        {
            if (triggerIndex == 1)
            {
                return new SwitchSinglePressUserActionCommand()
                {
                    SinglePressUserAction = triggerCommandLine
                };
            }
            else if (triggerIndex == 2)
            {
                return new SwitchDoublePressUserActionCommand()
                {
                    DoublePressUserAction = triggerCommandLine
                };
            }
            else
            {
                throw new ArgumentOutOfRangeException("triggerIndex");
            }
        }

        public static string TriggerCommandLine(this AsciiCommandBase command, int triggerIndex)
        {
            // A command whose CommandName is N gives "N SP" for index 1 and "N DP" for index 2.
            return string.Format("{0} {1}", command.CommandName, triggerIndex.TriggerTag());
        }

        public static void MatchCommandLine(this IAsciiCommandResponder responder, string commandLine)
        {
            var r = responder as AsciiResponder;
            if (r == null)
            {
                throw new ArgumentException("responder is not an AsciiResponder");
            }

            // The responder must be an AsciiResponder; any other implementation throws before
            // anything is set.
            r.MatchCommandLine = commandLine;
        }

        public static string TriggerTag(this int triggerIndex)
        {
            switch (triggerIndex)
            {
                case 1: 
                    return "SP";

                case 2:
                    return "DP";

                default:
                    throw new ArgumentOutOfRangeException("triggerIndex");
            }
        }
    }
}
