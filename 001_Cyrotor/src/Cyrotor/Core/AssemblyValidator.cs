/*
 * Reads each chosen assembly file with the metadata reader and lists the types it references from
 * elsewhere that fail the allowed and denied patterns. LoadAssembliesFromFolder gathers file
 * paths, which build up across calls, and ValidateAssemblies opens each path in turn and returns
 * one result per assembly, in the order the paths were added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace Cyrotor.Core
{
    /// <summary>
    /// Checks the types that plug-in assemblies reference from other assemblies against type
    /// patterns: "A.B" names one type, "A.*" every type under namespace A. The assemblies are read
    /// as metadata and never loaded.
    /// </summary>
    public class AssemblyValidator
    {
        private readonly List<string> assemblyPaths = new List<string>();

        /// <summary>
        /// Takes the assembly at path, or every assembly (*.dll) of the folder at path.
        /// </summary>
        public void LoadAssembliesFromFolder(string path)
        {
            // Only the folder's top level is searched; a path that is neither a folder nor a file
            // is ignored without error.
            if (Directory.Exists(path))
            {
                this.assemblyPaths.AddRange(Directory.GetFiles(path, "*.dll"));
            }
            else if (File.Exists(path))
            {
                this.assemblyPaths.Add(path);
            }
        }

        /// <summary>
        /// A referenced type is valid when it matches an allowed pattern and no denied one (denied
        /// may be null).
        /// </summary>
        public List<ValidationResult> ValidateAssemblies(List<string> allowedTypesLikes, List<string> deniedTypesLikes)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            foreach (string assemblyPath in this.assemblyPaths)
            {
                // Each file is open only while its metadata is read and is closed before the next
                // one.
                using (FileStream stream = File.OpenRead(assemblyPath))
                using (PEReader peReader = new PEReader(stream))
                {
                    MetadataReader reader = peReader.GetMetadataReader();
                    ValidationResult result = new ValidationResult(reader.GetString(reader.GetAssemblyDefinition().Name));
                    // TypeReferences lists the types this assembly refers to but does not define,
                    // so its own types are never checked.
                    foreach (TypeReferenceHandle handle in reader.TypeReferences)
                    {
                        string typeName = AssemblyValidator.FullName(reader, handle);
                        // With allowed System.* and denied System.IO.*, System.String passes,
                        // System.IO.File is listed, and a name already listed is not added again.
                        if ((!AssemblyValidator.Matches(allowedTypesLikes, typeName) || AssemblyValidator.Matches(deniedTypesLikes, typeName)) && !result.InvalidTypes.Contains(typeName))
                        {
                            result.InvalidTypes.Add(typeName);
                        }
                    }

                    results.Add(result);
                }
            }

            return results;
        }

        private static string FullName(MetadataReader reader, TypeReferenceHandle handle)
        {
            TypeReference type = reader.GetTypeReference(handle);
            string name = reader.GetString(type.Name);
            // For a nested type the scope is the enclosing type, joined with a dot, so Inner in
            // System.Outer reads System.Outer.Inner; generic names keep their metadata arity
            // suffix, as in System.Collections.Generic.List`1.
            if (type.ResolutionScope.Kind == HandleKind.TypeReference)
            {
                return AssemblyValidator.FullName(reader, (TypeReferenceHandle)type.ResolutionScope) + "." + name;
            }

            string space = reader.GetString(type.Namespace);
            return string.IsNullOrEmpty(space) ? name : space + "." + name;
        }

        private static bool Matches(List<string> typesLikes, string typeName)
        {
            // A null list matches nothing, so a null allowed list makes every referenced type
            // invalid.
            if (typesLikes == null)
            {
                return false;
            }

            foreach (string like in typesLikes)
            {
                // System.* keeps its dot as a prefix, so it matches System.String and
                // System.IO.File but neither System itself nor SystemX.Y; the comparison is
                // ordinal and case-sensitive.
                if (like.EndsWith(".*") ? typeName.StartsWith(like.Substring(0, like.Length - 1), StringComparison.Ordinal) : typeName == like)
                {
                    return true;
                }
            }

            return false;
        }

        public class ValidationResult
        {
            public ValidationResult(string assemblyName)
            {
                this.AssemblyName = assemblyName;
                this.InvalidTypes = new List<string>();
            }

            public string AssemblyName { get; private set; }

            public List<string> InvalidTypes { get; private set; }

            public bool IsValid
            {
                get { return this.InvalidTypes.Count == 0; }
            }
        }
    }
}
