/*
 * Runs a conversation script one item at a time. Items spoken by the Internal character are
 * control lines: "wait", "delay N", or a command passed to Coordinator.ExecuteCommand. All other
 * items are shown as speech through the DialogManager. Callers poll the execution, through the
 * implicit bool conversion or IsWaiting, and each poll moves past finished lines and commands
 * until it reaches something that must be waited on. itemId, dialog and itemBeginTime describe the
 * current item, its open speech and when it started; Next moves on and closes the previous speech
 * first. Dispose plays out remaining commands without showing speech.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace CoordinatorUtil
{
    public class ConversationExecution : IDisposable
    {
        public readonly Coordinator Coordinator;
        public readonly Conversation Conversation;
        public readonly ConversationData Data;
        /// <summary>
        /// -1 until MakeNonSkippable finds a line. ExecuteDlg also passes -1 to BeginSpeech for the
        /// item at this index.
        /// </summary>
        public int NonSkippableId = -1;

        /// <summary>
        /// -1 before the first Next. It reaches Instances.Length when the script is finished.
        /// </summary>
        int itemId = -1;
        /// <summary>
        /// A struct. A null Coordinator is how this class tells that no speech is open.
        /// </summary>
        DialogInstance dialog;
        /// <summary>
        /// Time.time when Next moved to the current item; a delay line counts from this moment.
        /// </summary>
        float itemBeginTime;

        /// <summary>
        /// Not read in this class. ExecuteCommand receives this execution, so commands can reach
        /// these values.
        /// </summary>
        public object Context;
        public int ContextArgument;

        public ConversationExecution(Coordinator coordinator, Conversation conversation, bool cancelable)
        {
            Coordinator = coordinator;
            Conversation = conversation;
            // A conversation with nothing left to say (ConversationOnce spent) runs as an empty script.
            Data = conversation.Select() ?? new ConversationData { Instances = new ConversationData.Instance[0] };

            if (!cancelable)
            {
                MakeNonSkippable();
            }
        }

        /// <summary>
        /// Records the index of the last item not spoken by the Internal character, so a timeout
        /// never advances past that line and a tap never dismisses it; -1 means no such line.
        /// </summary>
        public void MakeNonSkippable()
        {
            for (int i = 0; i < Data.Instances.Length; i++)
            {
                if (Data.Instances[i].Character.Character != Coordinator.References.Internal)
                {
                    NonSkippableId = i;
                }
            }
        }

        /// <summary>
        /// Polls like IsWaiting() and also handles timeouts. When a speech line has been active
        /// longer than timeout seconds, it is dropped and the next item starts at once, unless the
        /// current item is at or past NonSkippableId. Only one item starts per call: a command item
        /// runs and returns true, and any following items wait for the next poll. Example: with
        /// NonSkippableId 2 and timeout 5, item 1 shown for 6 seconds gives way to item 2, which a
        /// timeout then never advances.
        /// </summary>
        public bool IsWaiting(float timeout)
        {
            // That call may already have moved on; false here means the script is done.
            if (!IsWaiting())
            {
                return false;
            }
            if (dialog.Coordinator != null)
            {
                if (dialog.Instance.TimeSinceActive > timeout)
                {
                    if (NonSkippableId == -1 || itemId < NonSkippableId)
                    {
                        if (!Next())
                        {
                            return false;
                        }
                        else if (ExecuteWait())
                        {
                            return true;
                        }
                        else if (ExecuteCmd())
                        {
                            return true;
                        }
                        else if (ExecuteDlg())
                        {
                            return true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true while something must still be awaited: an open speech that is waiting, or
        /// an active wait or delay line. Otherwise it steps forward, running consecutive command
        /// lines in a single call, and stops at the next wait line or at the speech line it starts.
        /// At the end of the script it returns alwaysTrue.
        /// </summary>
        public bool IsWaiting(bool alwaysTrue = false)
        {
            if (dialog.Coordinator != null && dialog.IsWaiting())
            {
                return true;
            }
            if (ExecuteWait())
            {
                return true;
            }
            // After 1000 items the call returns true, and the next poll continues from where it
            // stopped.
            for (int i = 0; i < 1000; i++)
            {
                if (!Next())
                {
                    return alwaysTrue;
                }
                if (ExecuteWait())
                {
                    break;
                }
                if (ExecuteCmd())
                {
                    continue;
                }
                ExecuteDlg();
                break;
            }
            return true;
        }

        /// <summary>
        /// The first check stops itemId from passing Instances.Length, so repeated calls after the
        /// end keep it equal to the length instead of growing it.
        /// </summary>
        bool Next()
        {
            // Closing the speech here means every move forward ends the previous line, even when
            // the script is already over.
            if (dialog.Coordinator != null)
            {
                dialog.Dispose();
                dialog = default(DialogInstance);
            }
            if (itemId >= Data.Instances.Length)
            {
                return false;
            }
            itemId++;
            itemBeginTime = Time.time;
            if (itemId >= Data.Instances.Length)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True while the current Internal line holds the script. "wait" holds on every call.
        /// "delay N" holds until N seconds have passed since the item began: "delay 1.5" started at
        /// Time.time 10 holds until 11.5. While Time.frameCount is 0, a delay does not hold.
        /// </summary>
        bool ExecuteWait()
        {
            if (itemId < 0 || itemId >= Data.Instances.Length)
            {
                return false;
            }
            var item = Data.Instances[itemId];

            if (item.Character.Character == Coordinator.References.Internal)
            {
                if (item.Text == "wait")
                {
                    return true;
                }

                // The text after "delay " must parse as a float (with a decimal point, whatever the
                // culture); anything else makes float.Parse throw.
                if (item.Text.StartsWith("delay ") && Time.frameCount > 0)
                {
                    string delayStr = item.Text.Substring("delay ".Length);
                    if (Time.time - itemBeginTime < float.Parse(delayStr, CultureInfo.InvariantCulture))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any Internal item counts as a command, wait and delay lines included. IsWaiting checks
        /// ExecuteWait first, so only Dispose sends those lines here.
        /// </summary>
        bool ExecuteCmd()
        {
            if (itemId < 0 || itemId >= Data.Instances.Length)
            {
                return false;
            }
            var item = Data.Instances[itemId];
            if (item.Character.Character == Coordinator.References.Internal)
            {
                Coordinator.ExecuteCommand(item.Text, this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the current item as speech, using the conversation's template or else the
        /// manager's first template. The value passed after the text is -1 for the NonSkippableId
        /// item, 0.5 for item 0 and 0 otherwise. With NonSkippableId 0, item 0 gets -1.
        /// </summary>
        bool ExecuteDlg()
        {
            if (itemId < 0 || itemId >= Data.Instances.Length)
            {
                return false;
            }
            var item = Data.Instances[itemId];
            var template = Data.Template;
            if (template == null)
            {
                template = Coordinator.DialogManager.Templates[0];
            }

            dialog = new DialogInstance(Coordinator, 
                Coordinator.DialogManager.BeginSpeech(item.Character, template, item.Text,
                    NonSkippableId == itemId ? -1 : itemId == 0 ? .5f : 0f, true));
            return true;
        }

        /// <summary>
        /// Lets callers poll the execution as a condition. A Coordinator skip makes it false at
        /// once, without advancing or running anything.
        /// </summary>
        public static implicit operator bool(ConversationExecution c)
        {
            if (c.Coordinator.IsSkip(-1, -1))
            {
                return false;
            }
            return c.IsWaiting();
        }

        /// <summary>
        /// Plays out at most ten further items without showing them. Each Next closes any open
        /// speech, Internal items go to ExecuteCommand, and spoken lines are passed over.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < 10; i++)
            {
                if (!Next())
                {
                    break;
                }
                ExecuteCmd();
            }
            if (dialog.Coordinator != null)
            {
                dialog.Dispose();
            }
        }
    }
}
