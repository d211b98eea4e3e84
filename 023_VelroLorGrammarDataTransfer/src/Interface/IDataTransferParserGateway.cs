/*
 * Extends the common parser gateway contract with a Flush operation.
 */
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.DataTransfer.Interface
{
    public interface IDataTransferParserGateway : IParserGateway
    {
        #region Public Methods

        void Flush();

        #endregion
    }
}
