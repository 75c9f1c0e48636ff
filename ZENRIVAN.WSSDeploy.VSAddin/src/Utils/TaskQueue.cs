namespace ZENRIVAN.WSSDeploy.VSAddin.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// The Task Queue class
    /// </summary>
    public class TaskQueue
    {
        // The queue
        private readonly Queue<Task> queue = new Queue<Task>();

        /// <summary>
        /// Enqueue the task
        /// </summary>
        /// <param name="task">
        /// The new task
        /// </param>
        public void Enqueue(Task task)
        {
            // Only the enqueue that takes the queue from empty to one starts a worker. Later tasks
            // are picked up by that worker's chain, so tasks run one at a time in FIFO order.
            lock (this.queue)
            {
                this.queue.Enqueue(task);
                if (this.queue.Count == 1)
                    this.RunTaskInThreadPool();
            }
        }

        /// <summary>
        /// Clear the waiting tasks from the queue
        /// </summary>
        public void Clear()
        {
            lock (this.queue)
            {
                // The head is the task a worker runs or is about to run: it stays for that worker to
                // remove, so a task enqueued next waits for it and starts no second worker.
                Task head = this.queue.Count > 0 ? this.queue.Peek() : null;
                this.queue.Clear();
                if (head != null)
                    this.queue.Enqueue(head);
            }
        }

        /// <summary>
        /// Run the task in the thread pool
        /// </summary>
        private void RunTaskInThreadPool()
        {
            ThreadPool.QueueUserWorkItem(this.Execute);
        }

        /// <summary>
        /// Execute the task
        /// </summary>
        /// <param name="state">
        /// Parameter is not been use
        /// </param>
        private void Execute(object state)
        {
            Task current = null;
            lock (this.queue)
            {
                // Peek, not Dequeue: the running task stays at the head, Count stays at least 1,
                // and Enqueue does not start a second worker.
                if (this.queue.Count > 0)
                    current = this.queue.Peek();
            }

            if (current != null)
            {
                // Runs outside the lock, so Enqueue and Clear are not blocked for the length of a
                // task. A task that throws ends here, so the queue goes on with the next one.
                try
                {
                    current.TaskExecute();
                }
                catch (Exception)
                {
                }
            }

            lock (this.queue)
            {
                // Removes the finished task, which Clear leaves at the head.
                if (this.queue.Count > 0)
                {
                    this.queue.Dequeue();
                }

                if (this.queue.Count > 0)
                {
                    // Each next task is scheduled as a fresh thread-pool work item instead of a
                    // loop on this thread.
                    this.RunTaskInThreadPool();
                }
            }
        }
    }
}
