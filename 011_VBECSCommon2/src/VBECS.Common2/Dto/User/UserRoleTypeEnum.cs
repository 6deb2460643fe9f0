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
    }
}
