/*
 * Hands out entity transformers. Dimension transformers are built fresh on each call from the
 * mappings that DimensionMapper loads. Named transformers come from a per-instance list that
 * CheckTransformers creates lazily from a static type list shared by all factories. Failures while
 * building that list are logged, not thrown.
 */
using System.Diagnostics;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelbenor.Platform.Transformers
{
    public class TransformerFactory
    {
        private List<IV3EntityTransformer> _transformers;
        private static readonly object _mrLock = new object();
        private static List<Type> _transformerTypes;

        /// <summary>
        /// Loads the mappings anew on every call and takes the first one whose V3TypeID matches. It
        /// throws when no mapping exists or when its PlatformTypeNumber is zero or negative.
        /// </summary>
        public IV3EntityTransformer GetDimensionTransformer(int v3DimensionTypeNumber)
        {
            var mapper = new DimensionMapper();
            mapper.LoadMapping();
            var mapping = mapper.Mappings.FirstOrDefault(m => m.V3TypeID == v3DimensionTypeNumber);
            if (mapping == null)
            {
                throw new Exception("No mapping found for V3 dimensiontype " + v3DimensionTypeNumber);
            }
            if (mapping.PlatformTypeNumber <= 0)
            {
                throw new Exception(string.Format("Dimension type {0} is not mapped to a dimensiontype in web client", v3DimensionTypeNumber));
            }
            var transformer = new DimensionTransformer();
            transformer.SetDimensionType(mapping.V3TypeID, mapping.PlatformTypeNumber, mapping.V3Name);
            return transformer;
        }

        /// <summary>
        /// Gets a transformer
        /// </summary>
        /// <param name="entityName">Entity name</param>
        /// <returns></returns>
        public IV3EntityTransformer GetTransformer(string entityName)
        {
            // Matching uses EntityDisplayName, not EntityName, and ignores case; the first match
            // wins, and null means no match.
            CheckTransformers();
            foreach (var tf in _transformers)
            {
                if (tf.EntityDisplayName.Equals(entityName, StringComparison.OrdinalIgnoreCase))
                {
                    return tf;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the instance list once. The static type list is filled under double-checked
        /// locking, so concurrent factories create it only once.
        /// </summary>
        private void CheckTransformers()
        {
            var stage = "enter";
            try
            {
                if (_transformers == null)
                {
                    // The list is assigned before the loop, so if creating an instance fails,
                    // later calls see a non-null, partial list and do not retry.
                    _transformers = new List<IV3EntityTransformer>();
                    if (_transformerTypes == null)
                    {
                        lock (_mrLock)
                        {
                            if (_transformerTypes == null)
                            {
                                stage = "Gettin types";
                                _transformerTypes = new List<Type>();
                            }
                        }
                    }
                    stage = "Creating instances";
                    foreach (var typo in _transformerTypes)
                    {
                        _transformers.Add(Activator.CreateInstance(typo) as IV3EntityTransformer);
                    }
                }
            }
            catch (Exception ex)
            {
                // stage records the last step reached, so the first log entry names where the
                // failure happened. The exception is then swallowed.
                PELBENORHelper.LogException(new StackFrame(), new Exception("Transformer factory. Error on step " + stage));
                PELBENORHelper.LogException(new StackFrame(), ex);
                if (ex.InnerException != null)
                {
                    PELBENORHelper.LogException(new StackFrame(), ex.InnerException);
                }
            }
        }

    }
}
