/*
 * Repository contract to fetch one endpoint by integer id and to update one by id.
 */
using VBECS.Domain.Entities;
using VBECS.Domain.Repository;

namespace VBECS.RepositoryDomain.Interfaces
{
    public interface IVbecsEndPointRepository : IRepository
    {
        VbecsEndPoint GetById(int id);
        void Update(VbecsEndPoint endPoint, int id);
    }
}
