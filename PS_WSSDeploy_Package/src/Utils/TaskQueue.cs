using System;
using System.Collections.Generic;
using System.Threading;



namespace PS_WSSDeploy_Package.Utils
{
    /**//// <summary>
    /// 任务队列
    /// </summary>
    public class TaskQueue
    {
        readonly Queue<Task> queue = new Queue<Task>();

        /**//// <summary>
        /// 将任务添加到队列，并且在线程池中执行
        /// </summary>
        public void Enqueue(Task task)
        {
            lock (queue)
            {
                queue.Enqueue(task);

                if (queue.Count == 1)
                    RunTaskInThreadPool();
            }
        }

        /**//// <summary>
        /// 清空队列中等待的任务
        /// </summary>
        public void Clear()
        {
            lock (queue)
            {
                // The head is the task a worker runs or is about to run: it stays for that worker to remove,
                // so a task enqueued next waits for it and starts no second worker.
                Task head = queue.Count > 0 ? queue.Peek() : null;
                queue.Clear();
                if (head != null)
                    queue.Enqueue(head);
            }
        }

        /**//// <summary>
        /// 在线程池中启动一个新的线程
        /// </summary>
        private void RunTaskInThreadPool()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
        }

        /**//// <summary>
        /// 执行任务
        /// </summary>
        private void Execute(object state)
        {
            Task tk = null;

            lock (queue)
            {
                if (queue.Count > 0)
                    tk = queue.Peek();
            }

            if (tk != null)
            {
                // A task that throws ends here, so the queue goes on with the next one.
                try
                {
                    tk.TaskExecute();
                }
                catch (Exception)
                {
                }
            }

            lock (queue)
            {
                if (queue.Count > 0)
                    queue.Dequeue();

                if (queue.Count > 0)
                    RunTaskInThreadPool();
            }

        }
    }

}
