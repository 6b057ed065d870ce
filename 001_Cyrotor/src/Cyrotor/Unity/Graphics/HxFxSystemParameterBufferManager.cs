/*
 * Keeps a set of typed parameter buffers and matches object parameters to them by data type, so
 * each parameter is registered with the buffer that holds its type. A parameter whose type has no
 * buffer yet is queued, and it is handed over when CreateBuffer registers a buffer of that type.
 * PreEvolve refreshes the data of every buffer, and AddEvolveParameters binds every buffer to an
 * evolve part. Unload unloads and drops all buffers and forgets any queued parameters.
 */
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Graphics
{
    public class HxFxSystemParameterBufferManager : HxFxSystemComponent
    {
        public bool Verbose;

        List<IHxFxSystemParameterBuffer> buffers;

        /// <summary>
        /// Parameters waiting for a buffer of their data type. An entry leaves this list only when
        /// a matching buffer is registered, or on Unload.
        /// </summary>
        List<IHxFxSystemParameter> pendingRegistrationList;

        HxFxSystemParameterBufferManager()
        {
            this.buffers = new List<IHxFxSystemParameterBuffer>();
            this.pendingRegistrationList = new List<IHxFxSystemParameter>();
        }


        /// <summary>
        /// Buffers are unloaded before the list is cleared, because clearing first would lose the
        /// references needed to release them.
        /// </summary>
        public override void Unload()
        {
            for (var i = 0; i < this.buffers.Count; i++)
            {
                this.buffers[i].Unload();
            }

            this.buffers.Clear();
            this.pendingRegistrationList.Clear();
            
            base.Unload();
        }

        public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
        {
            base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);

            for (var i = 0; i < this.buffers.Count; i++)
            {
                this.buffers[i].UpdateDataBuffer();
            }
        }

        public override int ComputeNeededFlags()
        {
            return 8;
        }

        public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
        {
            // Always attempt to set the buffers
            // ... even if no parameters are actually registered
            for (var i = 0; i < this.buffers.Count; i++)
            {
                this.buffers[i].SetBuffer(evolvePart);
            }
        }

        /// <summary>
        /// Types are compared with exact equality, so a buffer matches only its own DataType and
        /// not base types or interfaces. The first match wins, and null means no buffer of that
        /// type exists.
        /// </summary>
        public IHxFxSystemParameterBuffer GetBufferForType(Type type)
        {
            for (var i = 0; i < this.buffers.Count; i++)
            {
                if (this.buffers[i].DataType == type)
                {
                    return this.buffers[i];
                }
            }

            return null;
        }



        /// <summary>
        /// The new buffer is registered right away, which also moves any queued parameters of type
        /// T into it.
        /// </summary>
        public HxFxSystemParameterBuffer<T> CreateBuffer<T>(string shaderParameter, T defaultValue, IHxFxSystem hxFxSystemManager, uint size, uint extraFrames = 1)
            where T : struct
        {
            HxFxRwBufferOption option = HxFxRwBufferOption.None;

            var buffer = new HxFxSystemParameterBuffer<T>(shaderParameter, size, extraFrames, defaultValue, hxFxSystemManager, option, this.Verbose);
            
            this.RegisterBuffer(buffer);
            
            return buffer;
        }

        /// <summary>
        /// Only removes the buffer from the manager's list, so it is no longer refreshed in
        /// PreEvolve or bound in AddEvolveParameters.
        /// </summary>
        public void DestroyBuffer(IHxFxSystemParameterBuffer buffer)
        {
            this.UnregisterBuffer(buffer);
        }


        public void RegisterObjectParameter(IHxFxSystemParameter objParam)
        {
            if (objParam == null)
            {
                throw new ArgumentNullException("Null Object Parameter");
            }

            // A null result means no buffer of this type exists yet, so the parameter is queued
            // instead of being dropped.
            var pb = this.GetBufferForType(objParam.DataType);

            if (pb != null)
            {
                pb.Register(objParam);
            }
            else
            {
                this.AddPendingRegistration(objParam);
            }
        }

        void RegisterBuffer(IHxFxSystemParameterBuffer buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Null Buffer");
            }

            this.buffers.Add(buffer);
            this.CheckPendingRegistrations(buffer);
        }

        void UnregisterBuffer(IHxFxSystemParameterBuffer buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Null Buffer");
            }

            this.buffers.Remove(buffer);
        }


        void AddPendingRegistration(IHxFxSystemParameter objParam)
        {
            this.pendingRegistrationList.Add(objParam);
        }

        /// <summary>
        /// The index advances only when nothing is removed, because RemoveAt shifts later entries
        /// down one slot. For pending [float A, int B, float C] and a new float buffer, A is
        /// registered at index 0, B is skipped, then C is registered at index 1, leaving [B].
        /// </summary>
        void CheckPendingRegistrations(IHxFxSystemParameterBuffer newBuffer)
        {
            var type = newBuffer.DataType;

            int i = 0;
            while (i < this.pendingRegistrationList.Count)
            {
                if (this.pendingRegistrationList[i].DataType == type)
                {
                    newBuffer.Register(this.pendingRegistrationList[i]);

                    this.pendingRegistrationList.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
    }
}
