/*
 * Defines two read-only EventArgs types. One carries the name of a remote control event, and the
 * other carries an id with a progress value.
 */
using System;

namespace IXRIREX
{
    public class RemoteControlEventArgs : EventArgs
    {
        /// <summary>
        /// Stored exactly as passed, including null; there is no setter.
        /// </summary>
        String currentRemoteEvent;

        public RemoteControlEventArgs(String evt) : base()
        {
            currentRemoteEvent = evt;
        }

        public String CurrentRemoteEvent
        {
            get
            {
                return currentRemoteEvent;
            }
        }
    }


    public class ProgressChangeEventArgs : EventArgs
    {
        private String id;
        private double progress;

        public ProgressChangeEventArgs(String id, double p)
        {
            this.id = id;
            this.progress = p;
        }

        public string ID
        {
            get { return id; }
        }

        public double CurrentProgress
        {
            get { return progress; }
        }

        /// <summary>
        /// With ID "a" and progress 0.5 the result is "[ProgressChangeEventArgs: ID=a,
        /// CurrentProgress=0.5]". The number is formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return $"[ProgressChangeEventArgs: ID={ID}, CurrentProgress={CurrentProgress}]";
        }
    }

}
