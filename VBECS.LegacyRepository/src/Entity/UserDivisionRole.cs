/*
 * Loads every division and role assignment for one user login through a stored procedure,
 * producing one UserDivisionRole per returned row; an empty result gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using renrelio.vbecs.Common;
using VBECS.Common2.Dto.User;

namespace VBECS.LegacyRepository.Entity
{
	internal class UserDivisionRole
	{
		#region Find
		public static IList<UserDivisionRole> Find( string userNtLoginId )
		{
			SqlParameter[] parameters = {
				new SqlParameter( "@vbecsuserid", SqlDbType.VarChar )
				{
					Value = userNtLoginId
				}
			};

			var records = StoredProcedure.GetDataTable( "dbo.spGetVbecsUserDivisionsAndRoles", parameters );
			var items = new List<UserDivisionRole>();

			foreach ( DataRow dtRow in records.Rows )
			{
				// Status, division code and division name are cast directly to string, so these
				// columns must be non-null in each row.
				string recordStatusCode = (string)dtRow[ "UserDivisionRoleRecordStatusCode" ];
				Guid nationalFacilityId = StDbNullConvert.ToGuid( dtRow[ "DivisionGuid" ] );
				string divisionCode = (string)dtRow[ "DivisionCode" ];
				string divisionName = (string)dtRow[ "DivisionName" ];
				// The integer role id is cast to UserRoleTypeEnum without a range check, so an
				// unknown number passes through as an unnamed enum value.
				var roleId = (UserRoleTypeEnum)StDbNullConvert.ToInt32( dtRow[ "UserRoleId" ] );
				byte[] rowVersion = StDbNullConvert.ToRowversion( dtRow[ "UserDivisionRoleRowVersion" ] );

				// IsActive is true only for the exact status "A"; the code and name are trimmed of
				// padding.
				var userDivisionRole = new UserDivisionRole
				{
					UserNtLoginId = userNtLoginId,
					RoleId = roleId,
					DivisionId = nationalFacilityId,
					IsActive = recordStatusCode == "A",
					DivisionCode = divisionCode.Trim(),
					DivisionName = divisionName.Trim(),
					RowVersion = rowVersion
				};

				items.Add( userDivisionRole );
			}

			return items;
		}

		#endregion

		public UserRoleTypeEnum RoleId { get; set; }

		public Guid DivisionId { get; set; }

		public string DivisionCode { get; set; }

		public string DivisionName { get; set; }

		public string UserNtLoginId { get; set; }

		public byte[] RowVersion { get; set; }

		public bool IsActive { get; set; }
	}
}
