using FenteVia.Tools;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>Operators: LoginWin, CreateUserWin and UserManagerWin's calls.</summary>
    public class OperatorTests
    {
        [Fact]
        public void LoginUserGivesItsFiveResults()
        {
            TestApp.Start();
            DBManage.InstertUser("cashier1", "pass123", "2024-01-05 09:30:07");
            DBManage.InstertUser("cashier2", "pass456", "2024-01-05 09:31:00");
            // Status "0" disables the operator.
            DBManage.setUserStatus("cashier2", "0");

            // Results: 0 unknown name, 1 disabled, 2 wrong password, 4 success, and 3 when the
            // query itself fails.
            Assert.Equal(0, DBManage.LoginUser("nobody", "pass123", "2024-01-06 08:00:00"));
            Assert.Equal(1, DBManage.LoginUser("cashier2", "pass456", "2024-01-06 08:00:00"));
            Assert.Equal(2, DBManage.LoginUser("cashier1", "pass124", "2024-01-06 08:00:00"));
            Assert.Equal(4, DBManage.LoginUser("cashier1", "pass123", "2024-01-06 08:00:00"));
            // A successful login stores the time it is given. Index 0 is cashier1 because
            // getAllUser lists in insertion order.
            Assert.Equal("2024-01-06 08:00:00", DBManage.getAllUser()[0].LastLoginTime);

            // With the table gone the query fails, and LoginUser reports 3 rather than throwing.
            TestApp.Sql("DROP TABLE tb_user_new");
            Assert.Equal(3, DBManage.LoginUser("cashier1", "pass123", "2024-01-06 08:00:00"));
        }

        [Fact]
        public void OperatorIsCreatedResetDisabledAndDeleted()
        {
            TestApp.Start();
            Assert.Empty(DBManage.getAllUser());
            Assert.False(DBManage.CheckUserExist("cashier1"));
            DBManage.InstertUser("cashier1", "pass123", "2024-01-05 09:30:07");
            DBManage.InstertUser("cashier2", "pass456", "2024-01-05 09:31:00");
            Assert.True(DBManage.CheckUserExist("cashier1"));

            DBManage.ResetUserPwd("cashier1", "newpass1");
            // The reset replaces the old password, so it no longer logs in.
            Assert.Equal(2, DBManage.LoginUser("cashier1", "pass123", "2024-01-06 08:00:00"));
            Assert.Equal(4, DBManage.LoginUser("cashier1", "newpass1", "2024-01-06 08:00:00"));

            Assert.True(DBManage.setUserStatus("cashier1", "0"));
            var users = DBManage.getAllUser();
            Assert.Equal(new[] { "cashier1", "cashier2" }, new[] { users[0].UserName, users[1].UserName });
            Assert.Equal("0", users[0].Status);
            Assert.Equal("1", users[1].Status);
            Assert.Equal("2024-01-05 09:30:07", users[0].CreateTime);
            Assert.True(DBManage.setUserStatus("cashier1", "1"));
            Assert.Equal(4, DBManage.LoginUser("cashier1", "newpass1", "2024-01-06 08:00:00"));
            // setUserStatus returns false when no row matches the name.
            Assert.False(DBManage.setUserStatus("nobody", "1"));

            Assert.True(DBManage.DeleteUser("cashier1"));
            // A second delete finds no row and returns false.
            Assert.False(DBManage.DeleteUser("cashier1"));
            Assert.False(DBManage.CheckUserExist("cashier1"));
            Assert.Single(DBManage.getAllUser());
        }
    }
}
