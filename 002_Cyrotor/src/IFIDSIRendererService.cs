/*
 * Graphics service built on integer slots: RegisterFIDSISlot returns an index that SetFIDSIData
 * and UnregisterFIDSISlot take back, and two further calls return radius values.
 */
using Cyrotor.Unity.Graphics;

public interface IFIDSIRendererService : IGraphicsService, Cyrotor.Unity.Framework.IService
{
    void SetFIDSIData(int slotIndex, FIDSIToRender fidsiToRender);

    int RegisterFIDSISlot();

    void UnregisterFIDSISlot(int slotIndex);

    float GetFIDSIRadius(float fidsiValue);

    float GetPopulationCircleRadius();
}
