/*
 * Event data holding one integer Id, set through the constructor or afterwards; defaults to zero.
 */
using System;

namespace SmartTask.View
{
    public class TaskCreatedEventArgs : EventArgs
    {
        public int Id { get; set; }

        public TaskCreatedEventArgs() { }

        public TaskCreatedEventArgs(int id)
        {
            Id = id;
        }
    }
}
