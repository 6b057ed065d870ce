/*
 * Graphics service that reports the size of its range data, copies range floats into a caller's
 * array, and returns the range for a context.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;

public interface ILodService : IGraphicsService, IService
{
	int RangeDataSize();

	int FillRangeData(float[] rangeDatas, int offset, int count);

	float GetRange(int lodContext);
}
