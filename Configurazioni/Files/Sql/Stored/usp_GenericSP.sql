@SqlCommand nvarchar(max)
AS
EXEC (@SqlCommand)
