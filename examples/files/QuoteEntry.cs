/*
 * Script whose one method opens an SqlConnection from the given string, then disposes it.
 */
using System.Data.SqlClient;

public class Script
{
    public void LoadQuotes(string connectionString)
    {
        using (var connection = new SqlConnection(connectionString))
        {
            connection.Open();
        }
    }
}
