/*
 * Exposes one List of FailureInfo entries through a getter-only property.
 */
using System.Collections.Generic;

public interface IFailureInfosProvider
{
    List<FailureInfo> FailureInfos { get; }
}
