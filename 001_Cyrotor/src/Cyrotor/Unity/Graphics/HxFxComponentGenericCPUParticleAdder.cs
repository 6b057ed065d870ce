/*
 * Queues particles built on the CPU and uploads them in batches to a GPU buffer that the evolve
 * pass reads as input. Load must run first: it creates the CPU-writable upload buffer, sized by
 * maxNewParticlePerFrame and filled with DefaultValue(), along with the empty queue and the shader
 * parameter name and its ID. AddParticle appends to the queue after checking the evolver's
 * particle type. Each AddParticles call then moves as many queued particles as the buffer holds
 * and binds the buffer read-only. Unload releases the buffer and drops the queue; Restart clears
 * the queue only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

namespace Cyrotor.Unity.Graphics
{
    public abstract class HxFxComponentGenericCPUParticleAdder<TParticle> : HxFxSystemComponent where TParticle : struct
    {

        /// <summary>
        /// Fill value for every slot of the upload buffer when Load creates it.
        /// </summary>
        protected abstract TParticle DefaultValue();


        /// <summary>
        /// Capacity of the upload buffer, read only in Load, so a new value takes effect at the
        /// next Load.
        /// </summary>
        [SerializeField()]
        private int maxNewParticlePerFrame = 1000;
        public int MaxNewParticlePerFrame
        {get {
                return this.maxNewParticlePerFrame;
            }
        }

        HxFxRWBuffer<TParticle> newParticleComputeBuffer;

        private Type cpuParticleType;

        private List<TParticle> particles;

        /// <summary>
        /// Stays empty until Load gives it the "_Input" + type-name default; after that it keeps
        /// the same name on later loads.
        /// </summary>
        private string evolveParameterName=string.Empty;

        private int evolveParameterNameId = -1;

       

        public override int ComputeNeededFlags()
        {
            return (int)HxFxEvolverNeededFlags.CPUParticle;
        }

        /// <summary>
        /// Rejects the particle, logging an error and returning false, when the evolver declares a
        /// CPU particle type other than TParticle. Otherwise it queues the particle with no upper
        /// limit. The queue exists only between Load and Unload.
        /// </summary>
        public bool AddParticle(TParticle particle, HxFxEvolverDescriptor evolver)
        {
            int index = evolver.EvolverIndex;

            if (evolver.CpuParticleType != this.cpuParticleType)
            {
                Diagnostics.LogError("Wrong particle Type : [{0}], expecting [{1}] by evolver [{2}].", this.cpuParticleType, evolver.CpuParticleType, evolver.name);
                return false;
            }

            this.particles.Add(particle);
            return true;
        }
        /// <summary>
        /// Returns 0 while the component is disabled; queued particles are then kept for a later
        /// call.
        /// </summary>
        public override int AddParticles(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
        {
            if (!enabled)
                return 0;

            int addedParticles = 0;

            if (this.particles.Count > 0)
            {
                TParticle[] wrContent = this.newParticleComputeBuffer.WriteContent;

                // The batch is capped by the buffer's write array. For example, with 1500 queued
                // and a 1000-slot array, 1000 are copied now and the remaining 500 move to the
                // front of the queue for the next call.
                int nb = System.Math.Min(wrContent.Length, this.particles.Count);

                this.particles.CopyTo(0, wrContent, 0, nb);

                if (nb < this.particles.Count)
                    this.particles.RemoveRange(0, nb);
                else
                    this.particles.Clear();

                addedParticles = nb;

            }
            // When nothing was copied, Apply and the binding are skipped, so no new-particle
            // buffer is set for this evolve pass.
            if (addedParticles > 0)
            {
                this.newParticleComputeBuffer.Apply();
                evolvePart.SetFrontBuffer(this.evolveParameterNameId, this.evolveParameterName, newParticleComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
            }

            return addedParticles;
        }

        public override void Load(IHxFxSystem hxFxSystemManager)
        {
            base.Load(hxFxSystemManager);

            Type tParticleType = typeof(TParticle);


            this.newParticleComputeBuffer = new HxFxRWBuffer<TParticle>("NewParticleComputeBuffer", this.maxNewParticlePerFrame
                , this.DefaultValue(), HxFxRwBufferOption.CPUWritable, 64);

            this.newParticleComputeBuffer.Create(true);

            this.cpuParticleType = tParticleType;
            this.particles = new List<TParticle>();


            // With a TParticle type named Spark, the name becomes "_InputSpark".
            if(this.evolveParameterName == string.Empty)
            {
                string parameterParticleName = tParticleType.Name;
                this.evolveParameterName = string.Format("_Input{0}", parameterParticleName);
            }

            // Resolved once per Load, so AddParticles can pass the cached ID each frame.
            this.evolveParameterNameId = HxFxSystemManager.EvolvePart.GetStringId(this.evolveParameterName);


        }

        /// <summary>
        /// Null checks make a repeated Unload, or an Unload without a Load, skip the release.
        /// </summary>
        public override void Unload()
        {
            if (this.newParticleComputeBuffer != null)
            {
                this.newParticleComputeBuffer.Release();
                this.newParticleComputeBuffer = null;
            }
            if (this.particles != null)
            {
                this.particles.Clear();
                this.particles = null;
            }

            base.Unload();
        }

        /// <summary>
        /// Particles queued and not uploaded yet are dropped.
        /// </summary>
        public override void Restart()
        {
            base.Restart();
            if (this.particles != null)
            {
                this.particles.Clear();
            }
        }

        protected virtual bool ValidateParticle(TParticle particle)
        {
            return true;
        }
    }
}
