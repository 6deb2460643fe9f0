/*
 * Applies user domain events directly to legacy relational tables through stored procedures, and
 * rebuilds a user's state on read as one synthetic creation event. Save picks a branch by event
 * type. Some types first pass an optimistic row-version check. Division-access changes and
 * undefining run inside a database record lock that a finally block releases. Each branch loads
 * the current user or role rows, changes them and writes them back. Lock and unlock share one
 * session Guid made per store instance, so a lock taken by this instance is recognised as its own;
 * the set of already-checked users also lives per instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using renrelio.vbecs.Common;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.CQRS.Events;
using VBECS.Domain.Events;
using VBECS.LegacyRepository.Entity;
using VBECS.RepositoryDomain.Entities;

namespace VBECS.LegacyRepository.EventStore
{
	internal class UserEventStore : IEventStore
	{
		/// <summary>
		/// Identifies this instance's lock session: lock_user_record sends it and accepts a
		/// conflicting lock that reports the same session Guid, and unlock_user_record sends it
		/// when releasing.
		/// </summary>
		private readonly Guid _lockSessionGuid;
		/// <summary>
		/// Users whose expected version was already compared by this instance; when HashSet.Add
		/// returns false the check is skipped, so only the first versioned event per user is
		/// compared with the database row version.
		/// </summary>
		private readonly HashSet<Guid> _checkedUsers = new HashSet<Guid>();

		public UserEventStore()
		{
			_lockSessionGuid = Guid.NewGuid();
		}

		/// <summary>
		/// Persists one event by updating the legacy rows it affects. Each branch rereads the rows
		/// before writing, so the row versions sent to the update procedures are the ones just
		/// loaded.
		/// </summary>
		public void Save(IEvent @event)
		{
			// Only these types are version-checked; the division grant, removal and role-change
			// events and UserCreatedEvent skip the comparison.
			if (@event is UsersEmailChangedEvent || @event is UsersNameChangedEvent || @event is VistAUserNameChanged || @event is UsersInitialsChangedEvent
			    || @event is UsersReActivatedEvent || @event is UserMapedToWindowsUser || @event is UsersUndefinedEvent)
			{
				check_expected_version(@event);
			}

			if (@event is UsersEmailChangedEvent)
			{
				var newAddress = ((UsersEmailChangedEvent)@event).NewUserEmail;

				// The user row is reread here so its current RowVersion travels with the update in
				// update_user_core_data.
				var user = VbecsUserFinder.SingleOrDefault(@event.Id);
				user.Email = newAddress;
				update_user_core_data(user);
			}
			else if (@event is UsersNameChangedEvent)
			{
				var newValue = ((UsersNameChangedEvent)@event).NewUserName;

				var user = VbecsUserFinder.SingleOrDefault(@event.Id);
				user.Name = newValue;
				update_user_core_data(user);
			}
			else if (@event is VistAUserNameChanged)
			{
				var newValue = ((VistAUserNameChanged)@event).NewVistAUserName;

				var user = VbecsUserFinder.SingleOrDefault(@event.Id);
				user.VistAUserName = newValue;
				update_user_core_data(user);
			}
			else if (@event is UsersInitialsChangedEvent)
			{
				var newValue = ((UsersInitialsChangedEvent)@event).NewUserInitials;

				var user = VbecsUserFinder.SingleOrDefault(@event.Id);
				user.Initials = newValue;
				update_user_core_data(user);
			}
			else if (@event is UsersAccessToDivisionRemovedEvent)
			{
				try
				{
					//	Lock record to handle possibility of calls in neo4j or in other processes
					lock_user_record(@event.Id);

					// Role rows are keyed by the NT login id rather than the user Guid, so the
					// login id is looked up first.
					var logonId = VbecsUserFinder.SingleOrDefault(@event.Id).UserNTLoginID;
					var allRoles = UserDivisionRole.Find(logonId);

					var removedDivision = ((UsersAccessToDivisionRemovedEvent)@event).DivisionId;
					// Single throws if the user has no role row, or more than one, for the removed
					// division; the finally block still releases the lock.
					var role = allRoles.Single(x => x.DivisionId == removedDivision);

					// Removal is a soft deactivation: the role row stays and is only marked
					// inactive, and assign_user_division_roles reactivates it if access is granted
					// again.
					role.IsActive = false;
					update_user_role(role, logonId);
				}
				finally
				{
					// Runs even when the lookup or update throws, so the lock taken above is
					// released on failure too.
					unlock_user_record(@event.Id);
				}
			}
			else if (@event is UsersAccessToDivisionGrantedEvent)
			{
				try
				{
					//	Lock record to handle possibility of calls in neo4j or in other processes
					lock_user_record(@event.Id);

					var logonId = VbecsUserFinder.SingleOrDefault(@event.Id).UserNTLoginID;

					var division = ((UsersAccessToDivisionGrantedEvent)@event).DivisionId;
					var newRole = ((UsersAccessToDivisionGrantedEvent)@event).Role;

					// A one-entry dictionary reuses the bulk path, which either reactivates an
					// existing row for that division or inserts a new one.
					assign_user_division_roles(logonId, new Dictionary<Guid, Common2.Dto.User.UserRoleTypeEnum> { { division, newRole } });
				}
				finally
				{
					unlock_user_record(@event.Id);
				}
			}
			else if (@event is UsersDivisionRoleChangedEvent)
			{
				try
				{
					//	Lock record to handle possibility of calls in neo4j or in other processes
					lock_user_record(@event.Id);

					var logonId = VbecsUserFinder.SingleOrDefault(@event.Id).UserNTLoginID;
					var allRoles = UserDivisionRole.Find(logonId);

					var division = ((UsersDivisionRoleChangedEvent)@event).DivisionId;
					var role = allRoles.Single(x => x.DivisionId == division);

					// Only the role id changes and IsActive is kept, so changing the role on an
					// inactive row leaves it inactive.
					role.RoleId = ((UsersDivisionRoleChangedEvent)@event).NewRole;
					update_user_role(role, logonId);
				}
				finally
				{
					unlock_user_record(@event.Id);
				}
			}
			else if (@event is UsersReActivatedEvent)
			{
				// Reactivation only sets the user's active flag; role rows are left as they were.
				var user = VbecsUserFinder.SingleOrDefault(@event.Id);
				user.IsActive = true;
				update_user_core_data(user);
			}
			else if (@event is UserMapedToWindowsUser)
			{
				// Moves a user onto the account named by LogonId: the old record is deactivated
				// with all its divisions, and its VistA user name, Duz and initials are copied to
				// the target.
				var e = (UserMapedToWindowsUser)@event;

				var userToDestoy = VbecsUserFinder.SingleOrDefault(@event.Id);
				// Roles are captured before they are cleared so that the old user's active
				// divisions can be granted again at the end.
				var assignedUserRoles = UserDivisionRole.Find(userToDestoy.UserNTLoginID);
				clear_user_divisional_access(userToDestoy.UserNTLoginID);
				userToDestoy.IsActive = false;
				update_user_core_data(userToDestoy);

				// This overload is called with the logon string, so the target is found by login
				// id rather than by Guid.
				var userToReceiveRoles = VbecsUserFinder.SingleOrDefault(e.LogonId);
				if (userToReceiveRoles != null)
				{
					//if exists make updates to ad user
					userToReceiveRoles.Name = e.VbecsUserName;
					userToReceiveRoles.Email = e.UserEmail;
					userToReceiveRoles.IsActive = true;
					userToReceiveRoles.VistAUserName = userToDestoy.VistAUserName;
					userToReceiveRoles.Duz = userToDestoy.Duz;
					userToReceiveRoles.Initials = userToDestoy.Initials;
					update_user_core_data(userToReceiveRoles);

					// An existing target account loses all of its own divisional access; only the
					// transferred roles are granted below.
					clear_user_divisional_access(userToReceiveRoles.UserNTLoginID);
				}
				else
				{
					//ad user does not exist create new active user
					create_vbecs_user(new UserCreatedEvent(Guid.NewGuid(), DateTimeOffset.UtcNow, userToDestoy.VistAUserName, userToDestoy.Duz,
					                                       userToDestoy.Initials, e.LogonId, e.VbecsUserName, e.UserEmail, null, null));
				}

				//	Grants access to any divisions that were active in old user. Those that are inactive are dropped as not needed.
				var activeRolesFromDestroyedUser = assignedUserRoles.Where(ur => ur.IsActive)
				                                                    .ToDictionary(x => x.DivisionId, x => x.RoleId);
				// Example: if the old user had division A active with some role and division B
				// inactive, only A is passed on, so the target ends with A active and any
				// divisions it held before inactive.
				assign_user_division_roles(e.LogonId, activeRolesFromDestroyedUser);

			}
			else if (@event is UsersUndefinedEvent)
			{
				try
				{
					//	Lock record to handle possibility of calls in neo4j or in other processes
					lock_user_record(@event.Id);

					// Undefining is a soft deactivation of the core record; its role rows are not
					// touched.
					var user = VbecsUserFinder.SingleOrDefault(@event.Id);

					user.IsActive = false;
					update_user_core_data(user);
				}
				finally
				{
					unlock_user_record(@event.Id);
				}

			}
			//	this occurs when CreateUser is called for an AD user that is already in VBECS (via a prior CreateVbecsUser call)
			else if (@event is UserCreatedEvent)
			{
				// When a record with the event's Guid already exists it is reactivated,
				// overwritten from the event and stripped of divisional access; otherwise a new
				// row is inserted. Division roles carried on the event are not written by this
				// branch.
				var e = (UserCreatedEvent)@event;

				var existingUser = VbecsUserFinder.SingleOrDefault(e.Id);
				if (existingUser != null)
				{
					existingUser.IsActive = true;
					existingUser.Name = e.Name;
					existingUser.VistAUserName = e.VistAUserName;
					existingUser.Email = e.Email;
					existingUser.Duz = e.Duz;
					existingUser.Initials = e.Initials;
					existingUser.UserNTLoginID = e.UserNTLoginID;
					update_user_core_data(existingUser);

					clear_user_divisional_access(existingUser.UserNTLoginID);
				}
				else
				{
					create_vbecs_user(e);
				}
			}
			else
			{
				// Any other event type ends here, so a new event type needs its own branch above
				// before it can be saved.
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Grants each division in the map: an existing role row for that division is reactivated
		/// and given the new role, otherwise a row is inserted with the division's code and name. A
		/// null or empty map does nothing.
		/// </summary>
		private void assign_user_division_roles(string userNtLoginId, IDictionary<Guid, Common2.Dto.User.UserRoleTypeEnum> newUserRoles)
		{
			if (newUserRoles == null || newUserRoles.Count == 0)
			{
				return;
			}

			// Loaded once before the loop, so every division is matched against the rows as they
			// were on entry.
			var userDivisionRoles = UserDivisionRole.Find(userNtLoginId);

			foreach (var pair in newUserRoles)
			{
				var divisionId = pair.Key;
				var newRole = pair.Value;
				// Single throws for an unknown division id, stopping the loop after any earlier
				// divisions were already written.
				var division = VbecsDivisionFinder.Single(divisionId);

				// SingleOrDefault throws if the user has two rows for the same division.
				var targetRole = userDivisionRoles.SingleOrDefault(x => x.DivisionId == divisionId);
				if (targetRole != null)
				{
					targetRole.IsActive = true;
					targetRole.RoleId = newRole;
					update_user_role(targetRole, userNtLoginId);
				}
				else
				{
					var newUserRole = new UserDivisionRole
						                  {
							                  DivisionCode = division.DivisionCode,
							                  DivisionId = divisionId,
							                  DivisionName = division.DivisionName,
							                  IsActive = true,
							                  RoleId = newRole
						                  };
					insert_user_role(newUserRole, userNtLoginId);
				}
			}
		}
		/// <summary>
		/// Deactivates every active role row for the login id with one update per row; inactive
		/// rows are skipped, so a user with no active roles causes no writes.
		/// </summary>
		private void clear_user_divisional_access(string logonId)
		{
			var deactivationSet = UserDivisionRole.Find(logonId).Where(x => x.IsActive);
			deactivationSet.ForEach(role =>
				{
					role.IsActive = false;
					update_user_role(role, logonId);
				});
		}

		/// <summary>
		/// Inserts a new active user row from the event's fields, using the event Id as the row
		/// Guid. A unique-constraint violation is labelled with its column; a clash on initials
		/// becomes a data-message BusinessException and any other is rethrown.
		/// </summary>
		private void create_vbecs_user(UserCreatedEvent @event)
		{
			var parms = new[]
				{
					StoredProcedure.MakeParameter("@vistausername", @event.VistAUserName, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(true), SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@userduz", @event.Duz, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@useremail", @event.Email, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@userinitials", @event.Initials, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@username", @event.Name, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@vbecsuserid", @event.UserNTLoginID, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@vbecsuserguid", @event.Id, SqlDbType.UniqueIdentifier),
					StoredProcedure.MakeParameter("@lastupdatefunctionid", (int)UpdateFunction.CommitMessagePreferences, SqlDbType.Int),
					StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@lastupdatedate", DateTime.UtcNow, SqlDbType.DateTime)
				};

			try
			{
				// The boolean result is not inspected; a failure surfaces only as an exception.
				new StoredProcedure().GetBoolReturnValue("dbo.spInsertVbecsUser", parms);
			}
			catch (UniqueDatabaseConstraintViolatedException xcp)
			{
				var ret = add_unique_constraint_violation_info(xcp);
				if (ret is UniqueDatabaseConstraintViolatedException
				    && ((UniqueDatabaseConstraintViolatedException)ret).ConflictingDbColumnName == "UserInitials")
				{
					throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.DataMessage, "These initials are already taken by another user", ret);
				}

				throw ret;
			}
		}
		/// <summary>
		/// Inserts a role row keyed by division code and login id; unlike update_user_role it sends
		/// no row version.
		/// </summary>
		private static void insert_user_role(UserDivisionRole userRole, string userNTLoginID)
		{
			var parms = new[]
				{
					StoredProcedure.MakeParameter("@divisioncode", userRole.DivisionCode, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@userroleid", userRole.RoleId, SqlDbType.Int),
					StoredProcedure.MakeParameter("@vbecsuserid", userNTLoginID, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(userRole.IsActive), SqlDbType.Char),
					StoredProcedure.MakeParameter("@lastupdatefunctionid", 67, SqlDbType.Int),
					StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@lastupdatedate", DateTime.UtcNow, SqlDbType.DateTime)
				};

			new StoredProcedure().GetBoolReturnValue("dbo.spInsertVbecsUserDivisionRole", parms);
		}
		/// <summary>
		/// Writes a role row's role id and active flag back together with the RowVersion loaded
		/// with it, so the role must come from UserDivisionRole.Find.
		/// </summary>
		private static void update_user_role(UserDivisionRole userRole, string userNTLoginID)
		{
			var parms = new[]
				{
					StoredProcedure.MakeParameter("@divisioncode", userRole.DivisionCode, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@userroleid", userRole.RoleId, SqlDbType.Int),
					StoredProcedure.MakeParameter("@vbecsuserid", userNTLoginID, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(userRole.IsActive), SqlDbType.Char),
					StoredProcedure.MakeParameter("@rowversion", userRole.RowVersion, SqlDbType.Binary),
					StoredProcedure.MakeParameter("@lastupdatefunctionid", 67, SqlDbType.Int),
					StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@lastupdatedate", DateTime.UtcNow, SqlDbType.DateTime)
				};

			new StoredProcedure().GetBoolReturnValue("dbo.spUpdateVbecsUserDivisionRole", parms);
		}

		/// <summary>
		/// Ignores fromVersion and rebuilds the whole user as one UserCreatedEvent carrying only
		/// active division roles and the stored RowVersion; an unknown user gives an empty list.
		/// </summary>
		public IEnumerable<IEvent> Get(Guid aggregateId, int fromVersion)
		{
			var user = VbecsUserFinder.SingleOrDefault(aggregateId);
			if (user == null)
			{
				return new List<IEvent>();
			}

			var userDivisions = UserDivisionRole.Find(user.UserNTLoginID).Where(x => x.IsActive).Select(x => new VBECS.Domain.DomainModels.User.UserDivisionRole(x.RoleId, x.DivisionId, x.DivisionCode)).ToList();

			// The event timestamp is the time of this read, not when the user was created.
			return new List<IEvent> { new UserCreatedEvent(user.Id, DateTimeOffset.UtcNow, user.VistAUserName, user.Duz, user.Initials, user.UserNTLoginID, user.Name, user.Email, userDivisions, user.RowVersion) };
		}

		/// <summary>
		/// Compares the event's Version with the stored RowVersion and throws a business-rule
		/// exception on mismatch. It is skipped when Version is null or empty, when this instance
		/// already checked the user, or when no user is found. Example: for two name changes to one
		/// user through the same store, the first is checked and recorded and the second is not
		/// compared, even though the first update changed the row version.
		/// </summary>
		private void check_expected_version(IEvent @event)
		{
			if (@event.Version == null || @event.Version.Length == 0 || !_checkedUsers.Add(@event.Id))
				return;

			var user = VbecsUserFinder.SingleOrDefault(@event.Id);
			if (user != null && !user.RowVersion.SequenceEqual(@event.Version))
				throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.BusinessRuleException,
					string.Format("The user {0} was changed by another user. Refresh it and try again.", user.Name));
		}

		/// <summary>
		/// Writes every core column of the user back, including IsActive as a record status code
		/// and the RowVersion read with the user; a clash on initials becomes a data-message
		/// BusinessException, as in create_vbecs_user.
		/// </summary>
		private static void update_user_core_data(VbecsUser user)
		{
			var parms = new[]
				{
					StoredProcedure.MakeParameter("@vistausername", user.VistAUserName, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(user.IsActive), SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@userduz", user.Duz, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@useremail", user.Email, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@userinitials", user.Initials, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@username", user.Name, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@vbecsuserid", user.UserNTLoginID, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@vbecsuserguid", user.Id, SqlDbType.UniqueIdentifier),
					StoredProcedure.MakeParameter("@rowversion", user.RowVersion, SqlDbType.Binary),
					StoredProcedure.MakeParameter("@lastupdatefunctionid", (int)UpdateFunction.CommitMessagePreferences, SqlDbType.Int),
					StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar),
					StoredProcedure.MakeParameter("@lastupdatedate", DateTime.UtcNow, SqlDbType.DateTime)
				};

			try
			{
				new StoredProcedure().GetBoolReturnValue("dbo.spUpdateVbecsUser", parms);
			}
			catch (UniqueDatabaseConstraintViolatedException xcp)
			{
				var ret = add_unique_constraint_violation_info(xcp);
				if (ret is UniqueDatabaseConstraintViolatedException
				    && ((UniqueDatabaseConstraintViolatedException)ret).ConflictingDbColumnName == "UserInitials")
				{
					throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.DataMessage, "These initials are already taken by another user", ret);
				}

				throw ret;
			}
		}

		/// <summary>
		/// Sets ConflictingDbColumnName by searching the lowercased exception message for known
		/// constraint names, also lowercased, with an ordinal search, so letter case does not
		/// affect the match. A message matching none of them returns the same exception with the
		/// column name unchanged.
		/// </summary>
		private static Exception add_unique_constraint_violation_info(UniqueDatabaseConstraintViolatedException xcp)
		{
			var msg = xcp.Message.ToLower();

			var vbecsUserId = "PK_VbecsUser".ToLower();
			if (msg.IndexOf(vbecsUserId, StringComparison.Ordinal) != -1)
			{
				xcp.ConflictingDbColumnName = "VbecsUserId";
				return xcp;
			}

			var userDuzKey = "UCK_VbecsUser_UserDuz".ToLower();
			if (msg.IndexOf(userDuzKey, StringComparison.Ordinal) != -1)
			{
				xcp.ConflictingDbColumnName = "UserDUZ";
				return xcp;
			}

			var userInitialsKey = "UCK_VbecsUser_UserInitials".ToLower();
			if (msg.IndexOf(userInitialsKey, StringComparison.Ordinal) != -1)
			{
				xcp.ConflictingDbColumnName = "UserInitials";
			}

			var vistAUserKey = "UCK_VbecsUser_VistaUserName".ToLower();
			if (msg.IndexOf(vistAUserKey, StringComparison.Ordinal) != -1)
			{
				xcp.ConflictingDbColumnName = "VistaUserName";
				return xcp;
			}

			return xcp;
		}

		/// <summary>
		/// Asks the lock procedure to lock the user Guid for this session and reads back exactly
		/// one row describing any conflict. A lock reported for this same session, or with form id
		/// 3, is accepted; otherwise it throws RecordAlreadyLockedException naming the holder, or a
		/// data-access exception when zero or several rows come back or the holder is not a known
		/// user.
		/// </summary>
		private void lock_user_record(Guid userId)
		{
			//	Here we lock the record block and check to see if any exception have occured when running the block.  If any exceptions were encountered, we check to see if the block
			//	is currently being locked by another user or by another form.
			var parms = new[]
				{
					new SqlParameter("@lockedrecordguid", DbType.Guid),
					new SqlParameter("@lockedformid", SqlDbType.Int),
					new SqlParameter("@lockfunctionid", SqlDbType.Int),
					new SqlParameter("@lastupdateuser", SqlDbType.VarChar),
					new SqlParameter("@lastupdatefunctionid", SqlDbType.Int),
					new SqlParameter("@divisioncode", SqlDbType.VarChar),
					new SqlParameter("@lockinactivitytimeoutmin", SqlDbType.Int),
					new SqlParameter("@sessionguid", SqlDbType.UniqueIdentifier),
					new SqlParameter("@multidivisionindicator", SqlDbType.Bit),
					new SqlParameter("baselockedformid", SqlDbType.Int)
				};
			// Values are set by array position, so these indexes must match the order of the
			// parameter list above.
			parms[0].Value = userId;
			parms[1].Value = 1;

			parms[9].Value = 1;

			parms[2].Value = LockFunctions.CommitMessagePreferences;
			parms[3].Value = Environment.UserName;
			parms[4].Value = 75;
			// DBNull sends no division code.
			parms[5].Value = DBNull.Value;
			parms[6].Value = 5;
			parms[7].Value = _lockSessionGuid;
			parms[8].Value = true;

			var table = StoredProcedure.GetDataTable("dbo.spInsertVbecsLock", parms);
			if (table.Rows.Count == 0 || table.Rows.Count > 1) //Only one row should have been returned from the stored procedure.
			{
				//	Should Throw a new data access BusinessException at this point.
				throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.DataAccessException, "User's record lock check failed");
			}
			var row = table.Rows[0];

			//PROCESS RESULTS TO SEE IF THE RECORD CAN BE LOCKED.
			var lockConflictIndicator = true;
			var lockedFormId = -1;
			var lastUpdateUser = string.Empty;
			var sessionGuid = Guid.Empty;
			var lastUpdateDate = DateTime.MinValue;
			if (table.Columns.Contains("LockConflictIndicator") && ( ! row.IsNull("LockConflictIndicator")))
			{
				// The column value is cast straight to LockConflictType, and any value other than
				// None counts as a conflict.
				lockConflictIndicator = (LockConflictType)row["LockConflictIndicator"] != LockConflictType.None;
			}
			if (table.Columns.Contains("LockedFormId") && ( ! row.IsNull("LockedFormId")))
			{
				lockedFormId = (int)row["LockedFormId"];
			}
			if (table.Columns.Contains("SessionGuid") && ( ! row.IsNull("SessionGuid")))
			{
				sessionGuid = (Guid)row["SessionGuid"];
			}
			if (table.Columns.Contains("LastUpdateUser") && ( ! row.IsNull("LastUpdateUser")))
			{
				lastUpdateUser = row["LastUpdateUser"].ToString();
			}
			if (table.Columns.Contains("LastUpdateDate") && ( ! row.IsNull("LastUpdateDate")))
			{
				lastUpdateDate = (DateTime)row["LastUpdateDate"];
			}
			// Example: when the returned SessionGuid equals _lockSessionGuid, this instance
			// already holds the lock, and the method returns without error even though a conflict
			// is flagged.
			if (lockConflictIndicator && sessionGuid != _lockSessionGuid && lockedFormId != 3)
			{
				//	A lock conflict has occured!! Figure out who locked the record and throw an exception

				var strLastUpdateDate = VBECSDateTime.FormatDateTimeString(lastUpdateDate);
				if (strLastUpdateDate != string.Empty)
				{
					strLastUpdateDate = " at " + strLastUpdateDate;
				}
				// A lock held in another session under the same Windows user name gets its own
				// message; the name comparison ignores case.
				if (string.Equals(Environment.UserName, lastUpdateUser, StringComparison.InvariantCultureIgnoreCase))
				{
					throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.RecordAlreadyLockedException, "You locked this record in VBECS" + strLastUpdateDate);
				}
				//	While in the scope of us caging the user to accessing VBECS tables, this works.  When that cage constraint becomes loosened, we may need a different method for finding users to return a nullable.
				var userWhoLockedRecord = VbecsUserFinder.SingleOrDefault(lastUpdateUser);
				if (userWhoLockedRecord == null)
				{
					throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.DataAccessException, string.Format("No user was found [{0}]", lastUpdateUser));
				}
				throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.RecordAlreadyLockedException, string.Format("Record already locked by {0}{1}", userWhoLockedRecord.Name, strLastUpdateDate));
			}
		}

		/// <summary>
		/// Deletes the lock for the user Guid under this instance's session Guid and lock function,
		/// without checking the returned int. Callers run it from finally, so it also runs after
		/// lock_user_record itself has thrown.
		/// </summary>
		public void unlock_user_record(Guid userId)
		{
			var parms =
				new[]
					{
						StoredProcedure.MakeParameter("LockedRecordGuid", userId, SqlDbType.UniqueIdentifier),
						StoredProcedure.MakeParameter("LockedFormId", 1, SqlDbType.SmallInt),
						StoredProcedure.MakeParameter("SessionGuid", _lockSessionGuid, SqlDbType.UniqueIdentifier),
						StoredProcedure.MakeParameter("LockFunctionId", (short)LockFunctions.CommitMessagePreferences, SqlDbType.SmallInt),
						StoredProcedure.MakeParameter("LastUpdateUser", Environment.UserName, SqlDbType.VarChar),
					};

			new StoredProcedure().GetIntReturnValue("dbo.spDeleteVbecsLock", parms);
		}

		/// <summary>
		/// Reads lock rows for the user Guid and throws RecordAlreadyLockedException if there are
		/// any; returning normally means no lock row was found.
		/// </summary>
		private void is_user_record_is_use(Guid userId)
		{
			var parms = new[]
				{
					new SqlParameter("@recordguid", DbType.Guid),
					new SqlParameter("@divisioncode", SqlDbType.VarChar),
				};
			parms[0].Value = userId;
			parms[1].Value = null; //default to always using the division

			var table = StoredProcedure.GetDataTable("dbo.spGetVbecsLock", parms);
			if (table.Rows.Count > 0)
			{
				throw new Common2.Message.BusinessException(Common2.Message.BusinessExceptionEnum.RecordAlreadyLockedException, "The user record is locked in VBECS");
			}
		}
	}
}
