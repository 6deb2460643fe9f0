/*
 * Loads VBECS users from stored procedures by login, by Guid, in full, or as the active users of
 * one division paired with their role. Every path maps rows through load. AllActiveInDivision also
 * reads the full role list through get_roles and matches each user row's role id against it. The
 * single lookups return the first row or null, and Single(Guid) throws BusinessException when
 * nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using renrelio.vbecs.Common;
using VBECS.Common2.Message;
using VBECS.RepositoryDomain.Entities;

namespace VBECS.LegacyRepository.Entity
{
	internal class VbecsUserFinder
	{
		/// <summary>
		/// Find VBECS User by NT login.
		/// </summary>
		/// <param name="logonId"></param>
		/// <returns></returns>
		public static VbecsUser SingleOrDefault( string logonId )
		{
			SqlParameter[] parameters = {
				new SqlParameter( "@vbecsuserid", SqlDbType.VarChar )
				{
					Value = logonId
				}
			};

			var table = StoredProcedure.GetDataTable( @"dbo.spGetVbecsUser", parameters );

			// An empty table gives null; with several rows only the first row is mapped.
			if ( table.Rows.Count <= 0 )
			{
				return null;
			}

			return load( table.Rows[ 0 ] );
		}

		/// <summary>
		/// Find VBECS User by user guid.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static VbecsUser SingleOrDefault( Guid id )
		{
			SqlParameter[] parameters = {
				new SqlParameter( "@userguid", SqlDbType.UniqueIdentifier ) { Value = id }
			};

			DataTable table = StoredProcedure.GetDataTable( @"dbo.spGetVbecsUserByGUID", parameters );

			if ( table.Rows.Count <= 0 )
			{
				return null;
			}

			return load( table.Rows[ 0 ] );
		}

		/// <summary>
		/// Reads the whole role list on each call; nothing is cached.
		/// </summary>
		private static IEnumerable<UserRole> get_roles()
		{
			var roles = new List<UserRole>();
			var table = StoredProcedure.GetDataTable( @"dbo.spGetUserRoleList" );
		    
            foreach (DataRow row in table.Rows)
		    {
		        roles.Add(new UserRole(){ Id = StDbNullConvert.ToInt32(row["UserRoleId"]),
		            Name = StDbNullConvert.ToString(row["UserRoleName"]),
		            SortOrder = StDbNullConvert.ToInt32(row["SortColumn"])});
            }

            return roles;

		}
		
		public static IDictionary<VbecsUser, UserRole> AllActiveInDivision(string divisionCode)
		{
		    SqlParameter divCode = new SqlParameter("@divisioncode", SqlDbType.Char) { Value = divisionCode };
            var dict = new Dictionary<VbecsUser, UserRole>(); 
            // Roles are read once before the loop rather than once per user row.
            var roles = get_roles().ToList();

		    foreach (DataRow row in StoredProcedure.GetDataTable(@"dbo.spGetVbecsUsersActiveForDivision", divCode).Rows)
		    {
                // roles.Single throws InvalidOperationException when no role, or more than one,
                // carries the row's UserRoleId; for example, a row with role id 5 needs exactly
                // one role with Id 5.
                dict.Add(load(row), roles.Single(r => r.Id == StDbNullConvert.ToInt32(row["UserRoleId"])));
            }

            return dict;
		}
		
		/// <summary>
		/// Get all VBECS Users
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<VbecsUser> All()
        {
            // The procedure runs when All is called, but Select is lazy: rows are mapped only
            // during enumeration, and each enumeration builds new VbecsUser objects.
            return StoredProcedure.GetDataTable("dbo.spGetAllVbecsUsers")
                .Rows.Cast<DataRow>().Select(dr => load(dr));
        }

        #region Find One

        /// <summary>
        /// Find a single VBECS User by its Id.
        /// Will throw BusinessException if not found.
        /// </summary>
        /// <param name="id">VBECS User Id</param>
        /// <returns>Found VBECS User</returns>
        public static VbecsUser Single( Guid id )
        {
            var record = SingleOrDefault( id );
            if ( record == null )
                throw new BusinessException( BusinessExceptionEnum.InvalidArgument, $"No user was found by provided Guid[{id}]" );

            return record;
        }

        #endregion

        private static VbecsUser load(DataRow dtRow)
		{
			// Only the DUZ is trimmed; the other strings are kept as stored.
			return new VbecsUser
			{
				Id = StDbNullConvert.ToGuid( dtRow[ "VbecsUserGuid" ] ),
				UserNTLoginID = StDbNullConvert.ToString( dtRow[ "VbecsUserId" ] ),
				Duz = StDbNullConvert.ToString( dtRow[ "UserDUZ" ] ).Trim(),
				Name = StDbNullConvert.ToString( dtRow[ "UserName" ] ),
				Initials = StDbNullConvert.ToString( dtRow[ "UserInitials" ] ),
				VistAUserName = StDbNullConvert.ToString( dtRow[ "VistaUserName" ] ),
				Email = StDbNullConvert.ToString( dtRow[ "UserEmail" ] ),
				IsActive = Utility.GetIsActiveStatusByStatusCode( dtRow[ "RecordStatusCode" ] ),
				RowVersion = StDbNullConvert.ToRowversion( dtRow[ "RowVersion" ] )
			};
		}
	}
}
