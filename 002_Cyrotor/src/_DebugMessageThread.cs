/*
 * Stress-tests order posting from several threads. StarThreads creates ten workers, each bound to
 * the player empire's AI controller, and starts one thread per worker. Each worker runs fifty
 * iterations: it logs its id, posts a resource transfer order, then sleeps one millisecond.
 */
using System.Threading;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public static class _DebugMessageThread
{
    private const int NumberOfThreads = 10;

    private const int NumberOfIterations = 50;

    public static void StarThreads()
    {
        Thread[] array = new Thread[NumberOfThreads];
        for (int i = 0; i < array.Length; i++)
        {
            Worker worker = new OrderWorker(NumberOfIterations);
            array[i] = new Thread(worker.DoWork);
        }
        // All threads are created before any of them starts, so every worker, its id and its
        // controller are set up on the calling thread.
        for (int j = 0; j < array.Length; j++)
        {
            array[j].Start();
        }
    }

    private class OrderWorker : Worker
    {
        private readonly PlayerController playerController;

        public OrderWorker(int iterations) : base(iterations)
        {
            this.playerController = Gui.PlayerEmpire.PlayerControllers.AI;
        }

        protected override void DoIteration()
        {
            base.DoIteration();
            this.playerController.PostOrder(new OrderTransferResource(0, DepartmentOfTheTreasury.Resources.EmpireMoney, 1f));
        }
    }

    private class Worker
    {
        private static int nextID = 0;

        private readonly int id;

        private int iterations;

        public Worker(int iterations)
        {
            this.id = nextID++;
            this.iterations = iterations;
        }

        public void DoWork()
        {
            // The post-decrement tests the old value, so an iteration count of 50 runs the body
            // exactly 50 times.
            while (this.iterations-- > 0)
            {
                this.DoIteration();
                Thread.Sleep(1);
            }
        }

        protected virtual void DoIteration()
        {
            Network.Log("[NetThread] Worker#{0} DoIteration()", new object[]
            {
                this.id
            });
        }
    }
}
