/*
 * User role types from None upward, with aliases. Undefined equals None, Tech equals Technologist,
 * Commander equals TraditionalSupervisor, and both Administrator and Supervisor equal
 * AdministratorSupervisor.
 */
namespace VBECS.Common2.Dto.User
{
    public enum UserRoleTypeEnum
    {
        None,
        Technologist,
        EnhancedTechnologist,
        LeadTechnologist,
        TraditionalSupervisor,
        EnhancedSupervisor,
        AdministratorSupervisor,
        Undefined = None,
        Tech = Technologist,
        Administrator = AdministratorSupervisor,
        Supervisor = AdministratorSupervisor,
        Commander = TraditionalSupervisor,
    }
}
