/*
 * Product codes numbered explicitly from 1 to 20. No member is 0, so a default value matches no
 * named product.
 */
namespace IXRARIX.Core.Licensing
{
    public enum IXRARIXProduct
    {
        VA = 1,   VADes = 2,
        VAAdv = 3,   VF = 4,
        VP = 5,   VS = 6,
        SB = 7,   QRW = 8,
        QM = 9,   QF = 10,
        QCW = 11,  VX = 12,
        TS = 13,  BS = 14,
        QS = 15,  RL = 16,
        CB = 17,  CS = 18,
        VA2D = 19, LH = 20,
    }
}
