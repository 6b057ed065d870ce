// Stand-in for the AI module's sync contract (namespace Cyrotor.AI.Common.IO.Sync): maps a gameplay type to
// an AI snapshot type, member by member, and copies a gameplay object into a snapshot.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.AI.Common.IO.Contract;

namespace Cyrotor.AI.Common.IO.Sync
{
    public class SyncContract
    {
        private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        private readonly List<Binding> bindings = new List<Binding>();

        public SyncContract(int gameplayContractId)
        {
            this.GameplayContractId = gameplayContractId;
        }

        [Flags]
        public enum SynchronizationTypeFlag
        {
            None = 0,
            Main = 1,
        }

        public int GameplayContractId { get; private set; }

        public Type GameplayType { get; private set; }

        public Type AIType { get; private set; }

        /// <summary>
        /// Throws when a specified member is missing on either side, so a contract that cannot be
        /// kept is never registered.
        /// </summary>
        public void Initialize(Type gameplayType, List<SnapshotSpecification> specifications, Type aiType)
        {
            if (gameplayType == null || aiType == null)
            {
                throw new ArgumentNullException(gameplayType == null ? "gameplayType" : "aiType");
            }

            this.GameplayType = gameplayType;
            this.AIType = aiType;
            this.bindings.Clear();
            if (specifications == null)
            {
                return;
            }

            for (int index = 0; index < specifications.Count; index++)
            {
                SnapshotSpecification specification = specifications[index];
                List<MemberInfo> path = new List<MemberInfo>();
                Type type = gameplayType;
                foreach (string name in specification.GameplayMember.Split('.'))
                {
                    MemberInfo member = SyncContract.FindMember(type, name);
                    path.Add(member);
                    type = SyncContract.MemberType(member);
                }

                this.bindings.Add(new Binding(path, SyncContract.FindMember(aiType, specification.SnapshotMember), specification.Flags));
            }
        }

        /// <summary>
        /// Copies every member of the given synchronization from the gameplay object into the AI
        /// snapshot. A null along a gameplay path gives the member its default value.
        /// </summary>
        public void ExecuteSync(object gameplayObject, object aiInstance, SynchronizationTypeFlag flag)
        {
            if (gameplayObject == null || aiInstance == null)
            {
                throw new ArgumentNullException(gameplayObject == null ? "gameplayObject" : "aiInstance");
            }

            for (int index = 0; index < this.bindings.Count; index++)
            {
                Binding binding = this.bindings[index];
                if ((binding.Flags & flag) == 0)
                {
                    continue;
                }

                object value = gameplayObject;
                for (int step = 0; step < binding.Path.Count && value != null; step++)
                {
                    value = SyncContract.Read(binding.Path[step], value);
                }

                SyncContract.Write(binding.Snapshot, aiInstance, value);
            }
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            MemberInfo member = (MemberInfo)type.GetProperty(name, MemberFlags) ?? type.GetField(name, MemberFlags);
            if (member == null)
            {
                throw new MissingMemberException(type.FullName, name);
            }

            return member;
        }

        private static Type MemberType(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        private static object Read(MemberInfo member, object target)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.GetValue(target, null) : ((FieldInfo)member).GetValue(target);
        }

        private static void Write(MemberInfo member, object target, object value)
        {
            Type type = SyncContract.MemberType(member);
            if (value == null)
            {
                value = type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            else if (!type.IsInstanceOfType(value))
            {
                value = type == typeof(string) ? value.ToString() : Convert.ChangeType(value, type);
            }

            PropertyInfo property = member as PropertyInfo;
            if (property != null)
            {
                property.SetValue(target, value, null);
            }
            else
            {
                ((FieldInfo)member).SetValue(target, value);
            }
        }

        private class Binding
        {
            public Binding(List<MemberInfo> path, MemberInfo snapshot, SynchronizationTypeFlag flags)
            {
                this.Path = path;
                this.Snapshot = snapshot;
                this.Flags = flags;
            }

            public List<MemberInfo> Path { get; private set; }

            public MemberInfo Snapshot { get; private set; }

            public SynchronizationTypeFlag Flags { get; private set; }
        }
    }
}
