/*
 * Hosts an ASP.NET Core web API in which every request except a file import first opens a network
 * session to a remote machine, and declares the fixed-size structs used with the native
 * FKAttendDLL calls. Main registers CORS, caches, scoped services and Swagger. It then builds a
 * pipeline that runs the exception handler, CORS, a connection middleware, authorization and the
 * controllers. The middleware reads the target from X-Dorrilix headers and connects through
 * Connection.Net. It passes the returned index and address to controllers through
 * HttpContext.Items and disconnects once the controller finishes. One semaphore shared by all
 * requests lets only one request hold a connection at a time.
 */
using TALRANIA.Models;
using TALRANIA.Services;
using TALRANIA.Utils;
using TALRANIA.Extensions;
using Microsoft.AspNetCore.Cors.Infrastructure;
using System.Runtime.InteropServices;

internal class Program
{
    private static void Main(string[] args)
    {

        var builder = WebApplication.CreateBuilder(args);

        builder.Services.AddCors(options =>
        {
            options.AddPolicy("_cors", policy =>
            {
                // Any origin, header and method is allowed; the policy only takes effect through
                // the UseCors("_cors") call below, whose name must match.
                policy.WithOrigins("*").AllowAnyHeader().AllowAnyMethod();
            });
        });

        builder.Services.AddMemoryCache();

        // Scoped means one instance per HTTP request, so these services can read the same
        // HttpContext.Items the middleware fills.
        builder.Services.AddScoped<UserMachineCompatibilityService>();
        builder.Services.AddScoped<UserService>();


        if (builder.Environment.IsDevelopment())
        {
            // Listens on every interface at port 5231 only in Development; other environments use
            // whatever URLs Kestrel is configured with.
            builder.WebHost.UseUrls("http://0.0.0.0:5231");
        }

        builder.WebHost.UseKestrel();

        builder.Services.AddControllers(); // untuk routing controller
        builder.Services.AddEndpointsApiExplorer(); // untuk Swagger

        builder.Services.AddSwaggerGen(c =>
        {
            c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "Dorrilix API", Version = "v1" });
            c.OperationFilter<CustomHeaderSwaggerAttribute>();
        });

        // This cache lives in process memory, like AddMemoryCache above, and is not shared between
        // instances.
        builder.Services.AddDistributedMemoryCache();

        var app = builder.Build();
        // Called before any other middleware is added, so whatever it registers sits ahead of CORS
        // and the connection middleware.
        app.ConfigureExceptionHandler();

        if (app.Environment.IsDevelopment())
        {
            app.UseSwagger();
            app.UseSwaggerUI();
        }

        // Aktifkan CORS sebelum MapControllers
        app.UseCors("_cors");

        // Created once in Main and captured by the middleware closure, so all requests share it;
        // the count of 1 allows only one device connection at a time across the app.
        SemaphoreSlim _semaphore = new(1, 1);

        // Runs after UseCors, which answers preflight requests itself, so OPTIONS calls never need
        // the X-Dorrilix headers.
        app.Use(async (context, next) =>
        {
            // Mengecualikan endpoint yang tidak memerlukan connection
            if (context.Request.Path.Equals("/api/v1/devices/import-enroll-from-file", StringComparison.OrdinalIgnoreCase))
            {
                // The import endpoint skips both the header check and the semaphore, so it can run
                // while another request holds a connection.
                await next();
                return;
            }

            string ip = context.Request.Headers["X-Dorrilix-IP"].FirstOrDefault() ?? "";
            string port = context.Request.Headers["X-Dorrilix-Port"].FirstOrDefault() ?? "";
            // A missing machine-number header becomes "0", so it only fails the check below when
            // sent as an empty value; the value is not used further in this middleware.
            string machineNumber = context.Request.Headers["X-Dorrilix-Machine-Number"].FirstOrDefault() ?? "0";
            string password = context.Request.Headers["X-Dorrilix-Password"].FirstOrDefault() ?? "";

            // Rejected before waiting on the semaphore, so bad requests do not queue behind an
            // open connection.
            if (ip == "" || port == "" || machineNumber == "" || password == "")
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsJsonAsync(new { });
                return;
            }

            // Every other request waits here, so a slow device call delays all later requests.
            await _semaphore.WaitAsync();

            try
            {
                // If the password header is not numeric, int.Parse inside Net throws; the outer
                // finally still releases the semaphore.
                int res = new Connection().Net(new NetAddress(string.Format("{0}:{1}", ip, port), password));

                // Values of 1 or more are a connection index; zero and negative values are treated
                // as failures.
                if (res >= 1)
                {
                    // koneksi berhasil
                    context.Items["comIdx"] = res;
                    // Controllers read "comIdx" and "address" from Items; both exist only on this
                    // path.
                    context.Items["address"] = string.Format("{0}:{1}", ip, port);

                    // Lanjut ke handler berikutnya (controller/endpoint)
                    try
                    {
                        await next.Invoke();
                    }
                    finally
                    {
                        // Inside finally so the device connection closes even when the controller
                        // throws, before the semaphore is released.
                        new Connection().CloseNet(res);
                    }
                }
                else if (res == -2)
                {
                    // invalid password
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    // Only the result -2 maps to 401; every other result below 1 becomes 500.
                    await context.Response.WriteAsJsonAsync(new { });
                }
                else
                {
                    // gagal koneksi
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    await context.Response.WriteAsJsonAsync(new { });
                }
            }
            finally
            {
                // The release always runs, whichever branch ran or whatever threw, so the next
                // queued request can proceed.
                _semaphore.Release();
            }
        });


        // Placed after the connection middleware, so it only sees requests that already hold a
        // connection or are the import path.
        app.UseAuthorization();



        // Mapping API controllers
        app.MapControllers();

        app.Run();
    }
}

/// <summary>
/// Hour and minute bytes for three periods, 12 bytes in all; Init sets every one to zero.
/// </summary>
internal struct SHIFT_TIME_SLOT
{
    public byte AMStartH;
    public byte AMStartM;
    public byte AMEndH;
    public byte AMEndM;
    public byte PMStartH;
    public byte PMStartM;
    public byte PMEndH;
    public byte PMEndM;
    public byte OVStartH;
    public byte OVStartM;
    public byte OVEndH;
    public byte OVEndM;

    public void Init()
    {
        AMStartH = 0;
        AMStartM = 0;
        AMEndH = 0;
        AMEndM = 0;
        PMStartH = 0;
        PMStartM = 0;
        PMEndH = 0;
        PMEndM = 0;
        OVStartH = 0;
        OVStartM = 0;
        OVEndH = 0;
        OVEndM = 0;
    }
}

internal struct POST_NAME
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public byte[] PostName; // Text type, internal string format is UTF-8

    /// <summary>
    /// Allocates the 128-byte buffer the ByValArray marshalling expects; a default instance has it
    /// null.
    /// </summary>
    public void Init()
    {
        PostName = new byte[128];
    }
}

/// <summary>
/// Size equals the sum of field sizes: 4 + 4 + 24×12 + 16×128 + 128 + 4 = 2476.
/// </summary>
internal struct POST_SHIFT_INFO
{
    public int Size;
    public int Ver;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public SHIFT_TIME_SLOT[] ShiftTime;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public POST_NAME[] PostInfo;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public byte[] CompanyName;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] Reserved;

    public void Init()
    {
        Size = 2476;
        Ver = 2;
        ShiftTime = new SHIFT_TIME_SLOT[24];
        // The new POST_NAME elements keep PostName null until Init is called on each one.
        PostInfo = new POST_NAME[16];
        CompanyName = new byte[128];
        Reserved = new byte[4];
    }
}

/// <summary>
/// Size 184 is 4+4+4+4+128+4+2+2+1+31; Init leaves Reserved and StartWeekdayOfMonth unchanged.
/// </summary>
internal struct USER_INFO
{
    public int Size;
    public int Ver;
    public uint UserId;
    public int Reserved;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public byte[] UserName;
    public int PostId;
    public short YearAssigned; // TIO only
    public short MonthAssigned; // TIO only
    public byte StartWeekdayOfMonth; // TIO only
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
    public byte[] ShiftId; // TIO only

    public void Init()
    {
        Size = 184;
        Ver = 2;
        YearAssigned = 0;
        MonthAssigned = 0;
        UserId = 0;
        UserName = new byte[128];
        PostId = 0;
        ShiftId = new byte[31];
    }
}

/// <summary>
/// Same layout as USER_INFO but with a 16-byte text UserId, giving 196 bytes.
/// </summary>
internal struct USER_INFO_STRING_ID
{
    public int Size;
    public int Ver;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] UserId; // Text type, internal string format is UTF-8
    public int Reserved;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public byte[] UserName; // Text type, internal string format is UTF-8
    public int PostId;
    public short YearAssigned; // TIO only
    public short MonthAssigned; // TIO only
    public byte StartWeekdayOfMonth; // TIO only
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
    public byte[] ShiftId; // TIO only

    public void Init()
    {
        Size = 196;
        Ver = 2;
        UserId = new byte[16];
        YearAssigned = 0;
        MonthAssigned = 0;
        UserName = new byte[128];
        PostId = 0;
        ShiftId = new byte[31];
    }
}

/// <summary>
/// The 32-byte UserId version: 4+4+32+4+128+4+2+2+1+31 = 212, tagged Ver 3 rather than 2.
/// </summary>
internal struct USER_INFO_STRING_ID_13_1
{
    public int Size;
    public int Ver;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] UserId; // Text type, internal string format is UTF-8
    public int Reserved;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public byte[] UserName; // Text type, internal string format is UTF-8
    public int PostId;
    public short YearAssigned; // TIO only
    public short MonthAssigned; // TIO only
    public byte StartWeekdayOfMonth; // TIO only
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
    public byte[] ShiftId; // TIO only

    public void Init()
    {
        Size = 212;
        Ver = 3;
        UserId = new byte[32];
        YearAssigned = 0;
        MonthAssigned = 0;
        UserName = new byte[128];
        PostId = 0;
        ShiftId = new byte[31];
    }
}

internal struct TIME_ZONE
{
    public int Size;
    public int TimeZoneId;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public TIME_SLOT[] TimeSlots;

    public void Init()
    {
        Size = 32;
        TimeZoneId = 0;
        TimeSlots = new TIME_SLOT[6];
    }
}

/// <summary>
/// Size 16 is 4 + 4 + 7 + 1, where the 7 bytes give one value per weekday slot.
/// </summary>
internal struct USER_WEEK_PASS_TIME
{
    public int Size;
    public uint UserId;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
    public byte[] WeekPassTime;
    public byte Reserved;

    public void Init()
    {
        Size = 16;
        UserId = 0;
        WeekPassTime = new byte[7];
    }
}

internal struct WEEK_OPEN_DOOR_TIME
{
    public int Size;
    public uint Type;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
    public byte[] WeekPassTime;
    public byte Reserved;

    public void Init()
    {
        Size = 16;
        Type = 0;
        WeekPassTime = new byte[7];
    }
}

/// <summary>
/// Header of 64 bytes: the 56-byte command code followed by the version and size integers.
/// </summary>
internal struct ExtCmdStructHeader
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
    public byte[] bytCmdCode;
    public int StructVer;
    public int StructSize;

    public void Init(string asCmdCode, int aStructVer, int aStructSize)
    {
        bytCmdCode = new byte[56];
        Array.Clear(bytCmdCode, 0, bytCmdCode.Length);
        byte[] src = System.Text.Encoding.GetEncoding("utf-8").GetBytes(asCmdCode);
        int len = src.Length;
        // Copies at most 55 bytes, so the final byte stays zero and longer command codes are cut
        // short.
        if (len > bytCmdCode.Length - 1) len = bytCmdCode.Length - 1;
        Array.Copy(src, bytCmdCode, len);
        StructVer = aStructVer;
        StructSize = aStructSize;
    }
}
